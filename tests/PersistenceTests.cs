/*
 * Round-trips a player record through the JSON writer and reader, checking that the login flag is
 * written under the short key "fb", that the empty fbID is dropped, and that the values survive.
 */
using JsonFx.Json;
using Xunit;

public class PersistenceTests
{
    [Fact]
    public void SavedPlayerKeepsItsFieldsAndLeavesOutDefaults()
    {
        var saved = new PlayerVO { userID = 1001L, xp = 250, fbID = "", userHasLoggedIntoFBEver = true };
        string json = JsonWriter.Serialize(saved);

        Assert.Contains("\"fb\":true", json);
        Assert.DoesNotContain("fbID", json);
        var loaded = JsonReader.Deserialize<PlayerVO>(json);
        Assert.Equal(1001L, (long)loaded.userID);
        Assert.Equal(250, (int)loaded.xp);
        Assert.True(loaded.userHasLoggedIntoFBEver);
    }
}
