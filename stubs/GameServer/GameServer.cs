// Stand-in for the game's server: the HTTP API the game's dependency chain and Services call, with users, their
// saves, sessions, alliances, attacks and replays kept in memory, and the alliance chat page (FORUM_BASE_URL "chat").
// Every answer comes from what it was sent, from how it is set up (API version, oldest app version, balance data
// bundle, clock, a maintenance page, system messages and gifts put for a user), and from the NPC bases in Npcs.json
// (the campaign's opponents, by user id), served like any player's save.
// Envelope: {"status_code":200,"error":null,"data":{...}}; POST bodies carry "data" (JSON of string fields) and/or
// "bdata" (JSON), urlencoded or multipart. Sign-in (Mobage tokens) and billing are not rebuilt: they are refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

public class GameServer
{
    public const int BadSession = 300;
    public const int NotFound = 404;
    public const int Refused = 401;

    class User
    {
        public long Id;
        public string Uuid, Session, SaveSession, GameData, Spec;
        public long LastUpdate, LastWoc, AllianceId;
        public bool SpecActive, Npc;
        public List<JsonObject> NewAttacks = new List<JsonObject>(), Mailbox = new List<JsonObject>(), SystemMessages = new List<JsonObject>(), Gifts = new List<JsonObject>();
    }

    class Alliance
    {
        public long Id;
        public string Name;
        public List<long> Members = new List<long>();
    }

    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<long, User> users = new Dictionary<long, User>();
    readonly Dictionary<long, Alliance> alliances = new Dictionary<long, Alliance>();
    readonly List<JsonObject> attacks = new List<JsonObject>();
    readonly List<string> replays = new List<string>();
    long nextId = 1000;
    public string BaseUrl { get; }
    /// <summary>The API version api2 announces; a call made under another "v{n}/" prefix is answered 308.</summary>
    public int ApiVersion { get; set; } = 1;
    /// <summary>When set, api2 answers 306 (new version) to an older app_version.</summary>
    public string MinAppVersion { get; set; }
    /// <summary>The balance data bundle api2 points at (URL and md5), or null for none.</summary>
    public string ConfigBundle { get; set; }
    /// <summary>How far the server's clock is off real time (the "woc" sync time).</summary>
    public TimeSpan ClockOffset { get; set; }
    /// <summary>When set, every call is answered with this page (as a proxy or a maintenance page would).</summary>
    public string MaintenancePage { get; set; }

    public GameServer(int port)
    {
        BaseUrl = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(BaseUrl);
        foreach (var npc in JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Npcs.json"))).AsObject())
            users[long.Parse(npc.Key)] = new User { Id = long.Parse(npc.Key), GameData = (string)npc.Value, Npc = true };
    }

    public void Start()
    {
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                _ = Task.Run(() => Serve(context));
            }
        });
    }

    public void Stop() => listener.Close();

    /// <summary>The save the server holds for the user, or null.</summary>
    public string GameDataOf(long userId)
    {
        lock (users)
            return users.TryGetValue(userId, out var user) ? user.GameData : null;
    }

    /// <summary>Puts a system message (its title, text, button or imgurl as the game reads them) for the user's next sync.</summary>
    public void AddSystemMessage(long userId, JsonObject message)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        lock (users)
            users[userId].SystemMessages.Add(new JsonObject { ["displayTime"] = now, ["expireTime"] = now + 86400, ["message"] = message.ToJsonString() });
    }

    /// <summary>Puts a gift of the item (its definition id) for the user's next sync.</summary>
    public void AddGift(long userId, string item)
    {
        lock (users)
            users[userId].Gifts.Add(new JsonObject { ["gift"] = new JsonObject { ["id"] = ++nextId, ["item"] = item }, ["fromUser"] = 0, ["toUser"] = userId, ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
    }

    public int UserCount
    {
        get { lock (users) return users.Count; }
    }

    void Serve(HttpListenerContext context)
    {
        string body, type = "application/json";
        try
        {
            var request = context.Request;
            var query = request.QueryString;
            var form = ReadForm(request);
            var data = form.TryGetValue("data", out var d) ? JsonNode.Parse(d)?.AsObject() : null;
            var bdata = form.TryGetValue("bdata", out var b) ? JsonNode.Parse(b)?.AsObject() : null;
            string path = request.Url.AbsolutePath.Trim('/');
            if (MaintenancePage != null)
            {
                body = MaintenancePage;
            }
            else if (path == "config_bundle")
            {
                body = ConfigBundle;
            }
            else if (path == "chat")
            {
                type = "text/html";
                lock (users)
                    body = ChatPage(query);
            }
            else if (path.StartsWith("replays/"))
            {
                int index = int.Parse(path.Substring(8));
                body = index < replays.Count ? replays[index] : null;
            }
            else
            {
                lock (users)
                {
                    var version = Regex.Match(path, @"^v(\d+)/");
                    body = (version.Success && version.Groups[1].Value != ApiVersion.ToString() ? Envelope(308, "api version changed", null)
                        : Answer(request.HttpMethod, path.Substring(version.Length), query, data ?? new JsonObject(), bdata)).ToJsonString();
                }
            }
        }
        catch (Exception e)
        {
            body = Envelope(500, e.Message, null).ToJsonString();
        }
        Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + (body == null ? "404" : body.Length > 160 ? body.Substring(0, 160) + "..." : body));
        var bytes = Encoding.UTF8.GetBytes(body ?? "");
        context.Response.StatusCode = body == null ? 404 : 200;
        context.Response.ContentType = type;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    /// <summary>The alliance's chat page, for one of its members signed in with that session; null otherwise.</summary>
    string ChatPage(System.Collections.Specialized.NameValueCollection query)
    {
        var user = users.Values.FirstOrDefault(u => u.Session != null && u.Session == query["session_id"] && u.Id.ToString() == query["user_id"]);
        if (user == null || !alliances.TryGetValue(user.AllianceId, out var alliance) || alliance.Id.ToString() != query["alliance_id"])
            return null;
        return $"<html><head><title>{alliance.Name} chat</title></head><body><h1>{alliance.Name}</h1><ul>"
            + string.Concat(alliance.Members.Select(m => $"<li>Player {m}</li>")) + "</ul></body></html>";
    }

    JsonObject Answer(string method, string path, System.Collections.Specialized.NameValueCollection query, JsonObject data, JsonObject bdata)
    {
        string[] part = path.Split('/');
        if (path == "api2")
        {
            if (MinAppVersion != null && string.Compare(query["app_version"] ?? "", MinAppVersion, StringComparison.Ordinal) < 0)
                return Envelope(306, "new version available", null);
            string md5 = ConfigBundle == null ? "" : Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(ConfigBundle)));
            return Ok(new JsonObject { ["api_version"] = ApiVersion, ["md5"] = md5, ["config_bundle_url"] = ConfigBundle == null ? "" : BaseUrl + "config_bundle", ["config_bucket"] = "a", ["config_version"] = "1" });
        }
        if (path == "new")
        {
            string uuid = query["uuid"];
            var known = users.Values.FirstOrDefault(u => uuid != null && u.Uuid == uuid);
            var user = known ?? new User { Id = ++nextId, Uuid = uuid };
            users[user.Id] = user;
            return Ok(new JsonObject { ["user"] = new JsonObject { ["id"] = user.Id }, ["is_new"] = known == null, ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
        }
        if (part[0] == "auth" || part[0] == "purchase")
            return Envelope(Refused, "not available", null);
        if (path == "random_replay")
        {
            var replayed = attacks.Where(a => a["replayDataUrl"] != null).ToList();
            if (replayed.Count == 0)
                return Ok(new JsonObject { ["replay"] = null, ["user_id"] = 0 });
            var pick = replayed[Random.Shared.Next(replayed.Count)];
            return Ok(new JsonObject { ["replay"] = new JsonObject { ["url"] = pick["replayDataUrl"].DeepClone(), ["version"] = pick["replayDataVersion"].DeepClone() }, ["user_id"] = pick["attacker"].DeepClone() });
        }

        var me = users.Values.FirstOrDefault(u => u.Session != null && u.Session == query["session_id"]);
        if (part[0] == "users" && part.Length == 3 && part[2] == "login")
        {
            if (!users.TryGetValue(long.Parse(part[1]), out var user))
                return Envelope(NotFound, "no such user", null);
            user.Session = Guid.NewGuid().ToString("N");
            return Ok(new JsonObject { ["session_id"] = user.Session, ["last_update"] = user.LastUpdate, ["last_update_session_id"] = user.SaveSession });
        }
        if (me == null)
            return Envelope(BadSession, "session expired", null);

        if (part[0] == "users" && part.Length == 3)
        {
            if (!users.TryGetValue(long.Parse(part[1]), out var user))
                return Envelope(NotFound, "no such user", null);
            switch (part[2])
            {
                case "game_data" when method == "POST":
                    if (user != me)
                        return Envelope(Refused, "not your data", null);
                    me.GameData = (string)bdata["game_data"];
                    me.LastUpdate = DateTime.UtcNow.Ticks;
                    me.SaveSession = me.Session;
                    return Ok(new JsonObject { ["last_update"] = me.LastUpdate });
                case "game_data":
                    if (user.GameData == null)
                        return Envelope(NotFound, "no game data", null);
                    return Ok(new JsonObject { ["alliance_id"] = user.AllianceId, ["alliance_bonus"] = new JsonObject(), ["game_data"] = GameData(user) });
                case "sync":
                    me.LastWoc = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), me.LastWoc + 1);
                    var sync = new JsonObject
                    {
                        ["attacks"] = new JsonArray(me.NewAttacks.Select(a => a.DeepClone()).ToArray()),
                        ["system_messages"] = new JsonArray(me.SystemMessages.Select(m => m.DeepClone()).ToArray()), ["serverDailyBonusObject"] = new JsonArray(),
                        ["gifts"] = new JsonArray(me.Gifts.Select(g => g.DeepClone()).ToArray()),
                        ["mailbox"] = new JsonArray(me.Mailbox.Select(m => m.DeepClone()).ToArray()),
                        ["alliance"] = AllianceVO(me.AllianceId, me), ["woc"] = me.LastWoc + (long)ClockOffset.TotalSeconds
                    };
                    me.NewAttacks.Clear();
                    me.Mailbox.Clear();
                    me.SystemMessages.Clear();
                    me.Gifts.Clear();
                    return Ok(sync);
                case "set_spec":
                    me.Spec = (string)data["spec"];
                    return Ok(null);
                case "activate_spec":
                    me.SpecActive = true;
                    return Ok(new JsonObject());
                case "matches":
                    int count = int.TryParse(query["count"], out var c) ? c : 5;
                    return Ok(new JsonObject { ["matches"] = ListItems(users.Values.Where(u => u != me && !u.Npc && u.GameData != null).OrderByDescending(u => u.LastUpdate).Take(count), me), ["npcs"] = ListItems(users.Values.Where(u => u.Npc), me), ["friendPlayers"] = new JsonArray() });
                case "hit_list":
                    return Ok(new JsonObject { ["attackers"] = new JsonArray(attacks.Where(a => (long)a["target"] == me.Id).Select(a => a.DeepClone()).ToArray()) });
                case "ally_list":
                    var others = users.Values.Where(u => u != me && !u.Npc && u.GameData != null).ToList();
                    return Ok(new JsonObject
                    {
                        ["unalliedPlayers"] = ListItems(others.Where(u => u.AllianceId == 0), me),
                        ["alliedPlayers"] = ListItems(others.Where(u => u.AllianceId != 0), me),
                        ["friendPlayers"] = new JsonArray()
                    });
                case "attack_request":
                    return users.ContainsKey(long.Parse((string)data["target_id"])) ? Ok(null) : Envelope(NotFound, "no such user", null);
                case "attack_result":
                    var target = users[long.Parse((string)data["target_id"])];
                    var attack = new JsonObject
                    {
                        ["attacker"] = me.Id, ["target"] = target.Id, ["attackerPlayer"] = ListItem(me, target), ["targetPlayer"] = ListItem(target, me),
                        ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["win"] = (string)data["win"] == "True",
                        ["metadataVersion"] = int.Parse((string)data["metadata_version"] ?? "0"), ["metadata"] = (string)data["metadata"],
                        ["replayDataVersion"] = 0, ["replayDataUrl"] = null
                    };
                    var tape = bdata?["replay_data"];
                    if (tape != null)
                    {
                        replays.Add(tape.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)tape : tape.ToJsonString());
                        attack["replayDataUrl"] = $"{BaseUrl}replays/{replays.Count - 1}";
                        attack["replayDataVersion"] = int.Parse(bdata["replay_data_version"]?.ToString() ?? "0");
                    }
                    attacks.Add(attack);
                    target.NewAttacks.Add(attack);
                    return Ok(null);
            }
        }
        if (part[0] == "alliance")
        {
            if (part.Length == 1)
            {
                var created = new Alliance { Id = ++nextId, Name = $"Alliance {nextId}" };
                alliances[created.Id] = created;
                Join(me, created);
                return Ok(new JsonObject { ["alliance"] = new JsonObject { ["id"] = created.Id, ["name"] = created.Name } });
            }
            if (!alliances.TryGetValue(long.Parse(part[1]), out var alliance))
                return Envelope(NotFound, "no such alliance", null);
            switch (part.Length == 3 ? part[2] : "")
            {
                case "":
                    return Ok(new JsonObject { ["alliance"] = AllianceVO(alliance.Id, me) });
                case "invite":
                    if (!users.TryGetValue(long.Parse((string)data["target_id"]), out var invited))
                        return Envelope(NotFound, "no such user", null);
                    invited.Mailbox.Add(new JsonObject
                    {
                        ["id"] = ++nextId, ["fromUser"] = me.Id, ["toUser"] = invited.Id, ["type"] = "invite", ["subject"] = alliance.Name, ["message"] = "",
                        ["metadata"] = new JsonObject { ["player"] = ListItem(me, invited) }.ToJsonString(), ["read"] = false, ["deleted"] = false
                    });
                    return Ok(null);
                case "join":
                    Join(me, alliance);
                    return Ok(null);
                case "leave":
                    alliance.Members.Remove(me.Id);
                    me.AllianceId = 0;
                    return Ok(null);
            }
        }
        return Envelope(NotFound, "unknown call " + path, null);
    }

    void Join(User user, Alliance alliance)
    {
        if (user.AllianceId != 0 && alliances.TryGetValue(user.AllianceId, out var old))
            old.Members.Remove(user.Id);
        alliance.Members.Add(user.Id);
        user.AllianceId = alliance.Id;
    }

    JsonObject AllianceVO(long id, User me)
    {
        if (!alliances.TryGetValue(id, out var alliance))
            return null;
        return new JsonObject
        {
            ["id"] = alliance.Id, ["name"] = alliance.Name, ["active"] = true, ["memberCount"] = alliance.Members.Count,
            ["memberData"] = ListItems(alliance.Members.Select(m => users[m]), me)
        };
    }

    static JsonNode Saved(User user, string field)
    {
        try { return user.GameData == null ? null : JsonNode.Parse(user.GameData)?[field]?.DeepClone(); } catch { return null; }
    }

    JsonObject GameData(User user) => new JsonObject
    {
        ["userId"] = user.Id, ["name"] = "Player " + user.Id, ["data"] = user.GameData, ["dataVersion"] = 4,
        ["level"] = Saved(user, "level") ?? 1, ["matchmakingStrength"] = Saved(user, "matchmakingStrength") ?? 1,
        ["wins"] = Saved(user, "wins") ?? 0, ["losses"] = Saved(user, "losses") ?? 0, ["streak"] = 0, ["isNpc"] = user.Npc,
        ["lastUpdate"] = user.LastUpdate, ["pictureUrl"] = ""
    };

    JsonObject ListItem(User user, User me) => new JsonObject
    {
        ["userId"] = user.Id, ["name"] = "Player " + user.Id, ["allianceId"] = user.AllianceId,
        ["allianceName"] = alliances.TryGetValue(user.AllianceId, out var a) ? a.Name : null, ["level"] = Saved(user, "level") ?? 1,
        ["spec"] = user.Spec != null ? JsonValue.Create(user.Spec) : Saved(user, "allianceSpecialty"), ["specActive"] = user.SpecActive, ["pictureUrl"] = "", ["isAlly"] = user.AllianceId != 0 && user.AllianceId == me.AllianceId
    };

    JsonArray ListItems(IEnumerable<User> list, User me) => new JsonArray(list.Select(u => (JsonNode)ListItem(u, me)).ToArray());

    static JsonObject Ok(JsonObject data) => Envelope(200, null, data);

    static JsonObject Envelope(int code, string error, JsonObject data)
    {
        var envelope = new JsonObject { ["status_code"] = code, ["error"] = error };
        if (data != null)
            envelope["data"] = data;
        return envelope;
    }

    /// <summary>The POST fields, from an urlencoded or a multipart/form-data body.</summary>
    static Dictionary<string, string> ReadForm(HttpListenerRequest request)
    {
        var fields = new Dictionary<string, string>();
        if (!request.HasEntityBody)
            return fields;
        var body = new MemoryStream();
        request.InputStream.CopyTo(body);
        string type = request.ContentType ?? "";
        var boundary = Regex.Match(type, "boundary=\"?([^\";]+)");
        if (!boundary.Success)
        {
            foreach (var pair in Encoding.UTF8.GetString(body.ToArray()).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                fields[WebUtility.UrlDecode(eq < 0 ? pair : pair[..eq])] = eq < 0 ? "" : WebUtility.UrlDecode(pair[(eq + 1)..]);
            }
            return fields;
        }
        string text = Encoding.UTF8.GetString(body.ToArray());
        foreach (string section in text.Split("--" + boundary.Groups[1].Value))
        {
            int headerEnd = section.IndexOf("\r\n\r\n");
            var name = Regex.Match(section, "name=\"([^\"]+)\"");
            if (headerEnd < 0 || !name.Success)
                continue;
            string value = section.Substring(headerEnd + 4);
            fields[name.Groups[1].Value] = value.EndsWith("\r\n") ? value[..^2] : value;
        }
        return fields;
    }
}
