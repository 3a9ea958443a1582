/*
 * Loads the player from a JSON string in PlayerPrefs, or uses the default player when no save
 * exists. It then applies development overrides and a wall-item conversion before returning.
 * Saving serializes the player back under the same key. A checksum of each loaded blob is appended
 * to the player's mostRecentCRCs history. Reset paths delete the stored key, so the following
 * HasKey check falls through to the default player.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

public static class PlayerSerializationHelper 
{
	
	public const string  PLAYER_DATA_KEY				=   "PLAYER_KEY";

	/// <summary>
	/// Static, so it persists across calls for the whole process.
	/// </summary>
	private static bool resetPlayerOnce = false;
    public static PlayerVO loadFromPrefs(bool forceReset = false) {



        var toReturn = new PlayerVO();
        var hasTag = DevelopmentSettings.isTagActive("resetPlayer");
        if (hasTag || forceReset) {

            // forceReset without the tag resets on every call. While the tag is active, only the
            // first call resets, even if forceReset is passed.
            if (!resetPlayerOnce || !hasTag) {
                manuallyOverwritePlayerData();
                resetPlayerOnce = true;
            }
        }
        if (PlayerPrefs.HasKey(PLAYER_DATA_KEY)) {
            string jsonBlob = getPlayerStringFromPlayerPrefs();
            toReturn = playerVOFromJsonString(jsonBlob);
            
            // Each char is cut to its low 8 bits before checksumming.
            byte[] bytes = new byte[jsonBlob.Length];
            for (int i=0; i<jsonBlob.Length; i++) {
                bytes[i] = (byte)jsonBlob[i];
            }
            var crc = CRC32(bytes);
            if (toReturn.mostRecentCRCs == null) {
                toReturn.mostRecentCRCs = new List<string>();
            }
            toReturn.mostRecentCRCs.Add(crc.ToString());
            // Keeps the newest 10 checksums, dropping the oldest first.
            while (toReturn.mostRecentCRCs.Count > 10) {
                toReturn.mostRecentCRCs.RemoveAt(0);
            }
            
            if (DevelopmentSettings.isTagActive("SerializationSpam")) {
                Spam.Log("got player data from json string: " + jsonBlob);
            }
        } else {
            toReturn = getDefaultPlayer();
            Warning.Log("Loaded default player data");
        }



        if (DevelopmentSettings.isTagActive("skipTutorial")) {
            // The tutorial skip runs one frame later through a callback.
            SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(MissionSystem.SkipEntireTutorial);
        }

        if (!string.IsNullOrEmpty(DevelopmentSettings.getConfigurationSetting("FAKE_USERID"))) {
            toReturn.userID = long.Parse(DevelopmentSettings.getConfigurationSetting("FAKE_USERID"));
        }

        // Runs after FAKE_USERID, so fake data replaces the whole player, including that userID.
        var dbg = DevelopmentSettings.getConfigurationSetting("fakePlayerData");
        if (!string.IsNullOrEmpty(dbg)) {
            toReturn = playerVOFromJsonString(dbg);
            Warning.Log("Loaded fake player data");
        }

        // Converts wall item instances: they are removed from inventory. The wall buddy id goes
        // into inactive equipment, with a gift event, unless it is already in either list.
        // Instances whose type id is not in the dictionary are kept.
        toReturn.itemInstances.RemoveAll(obj => {
            ItemStaticProperties item;
            if (Model.dictionaryOfStaticProperties.TryGetValue(obj.itemTypeIDString, out item) && item.itemTags.HasTag(ItemTags.Wall)) {
                if (toReturn.activeEquipment == null)          {       toReturn.activeEquipment = new List<string>();        }
                if (toReturn.inactiveEquipmentIds == null)     {       toReturn.inactiveEquipmentIds = new List<string>();   }
                if (!toReturn.activeEquipment.Contains(HardcodedGUIDs.WALL_BUDDY_GUID) && !toReturn.inactiveEquipmentIds.Contains(HardcodedGUIDs.WALL_BUDDY_GUID)) {
                    FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.GIFT_WallBuddy, String.Empty, true); 
                    toReturn.inactiveEquipmentIds.Add(HardcodedGUIDs.WALL_BUDDY_GUID);
                }
                return true;
            } else {
                return false;
            }
        });

        // The returned player always carries the current public format version, whatever was
        // loaded.
        toReturn.PLAYER_DATAFORMAT_VERSION = PlayerVO.PLAYER_DATAFORMAT_VERSION_PUBLIC;

        return toReturn;
    }

    public static string getJsonBlob(PlayerVO playerData) {
        return playerData.JsonSerialize();
    }
	
	public static string getPlayerStringFromPlayerPrefs() {
		return PlayerPrefs.GetString(PLAYER_DATA_KEY);
	}

	public static void saveToPrefs(string playerdata) {
		saveToPrefs(playerVOFromJsonString(playerdata));
	}
	public static void saveToPrefs(PlayerVO playerdata) {
	    // Mission state is saved before the player blob is written.
	    MissionSystem.Save();

		Spam.Log("Saving player data...");
	    var jsonBlob = getJsonBlob(playerdata);

		// An empty blob leaves the previously stored value unchanged.
		if (!string.IsNullOrEmpty(jsonBlob)) {
			PlayerPrefs.SetString(PLAYER_DATA_KEY, jsonBlob);
			PlayerPrefs.Save();
			
			TestFlightUnity.PassCheckpoint("Wrote player data to prefs");
			
			
			if (DevelopmentSettings.isTagActive("SerializationSpam")) {
			 Spam.Log("Wrote string: " + jsonBlob);
			}
		} else {
			Error.Log("could not write player string for some reason!  Really bad!");
		}
	}



    //////////////////////////////////////////////
    // HELPERS
    private static uint CRC32(byte[] byteArray) {
        // Null or empty input is logged and returns 0.
        if (byteArray == null || byteArray.Length < 1) {
            FlurryEvent.LogHardError("Tried to get the crc of an empty byte array!");
            return 0;
        }
        // The 256-entry lookup table is rebuilt on every call.
        ulong[] crcTable = new ulong[256];
        for (int i = 0; i < 256; i++) {
            ulong crc = (ulong) i;
            for (int j = 0; j < 8; j++) {
                if ((crc & 1) == 1) {
                    crc = (crc >> 1) ^ 0xEDB88320;
                }
                else {
                    crc = crc >> 1;
                }
            }
            crcTable[i] = crc;
        }
        // The register starts at all ones, and the result is XORed with all ones again before
        // truncating to 32 bits.
        ulong rollingCRC = 0xFFFFFFFF;

        for (int i = 0; i < byteArray.Length; i++) {
            rollingCRC = (crcTable[(rollingCRC ^ byteArray[i]) & 0xFF]) ^ (rollingCRC >> 8);
        }
        return (uint) (rollingCRC ^ 0xFFFFFFFFL);
    }

    
    public static PlayerVO playerVOFromJsonString(string playerRawJSON) {
        return playerRawJSON.JsonDeserialize<PlayerVO>();
    }

    public static PlayerVO getDefaultPlayer() {
        return DefaultPlayerHelper.getDefaultPlayer();
    }

    public static void manuallyOverwritePlayerData() {
        PlayerPrefs.DeleteKey(PLAYER_DATA_KEY);
        PlayerPrefs.Save();
        // The current player is cleared only when a model exists.
        if (Model.modelIsAvailable) {
            Model.model.currentPlayer = null;
        }
    }


}
