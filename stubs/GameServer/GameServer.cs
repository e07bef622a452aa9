// Stand-in for the game's server, in-process, for the console port.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Keeps one player's state as JSON read from the files in data/ and answers each message with (replyType, replyJson) pairs.
// Messages it has no answer for yet are recorded in Received.
public static class GameServer
{
    private static JObject s_player;
    private static JObject s_coreData;
    private static JObject s_manifest;
    private static readonly List<KeyValuePair<string, string>> s_received = new List<KeyValuePair<string, string>>();

    public static string DataDirectory = Path.Combine(AppContext.BaseDirectory, "GameServer", "data");

    public static IList<KeyValuePair<string, string>> Received { get { return s_received; } }

    private static JObject Load(string name)
    {
        return JObject.Parse(File.ReadAllText(Path.Combine(DataDirectory, name + ".json")));
    }

    private static void EnsureLoaded()
    {
        if (s_player != null) return;
        s_player = Load("player");
        s_coreData = Load("core_data");
        s_manifest = Load("manifest");
    }

    private static long NowMS()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    private static KeyValuePair<string, string> Reply(string type, JToken body)
    {
        return new KeyValuePair<string, string>(type, body.ToString(Formatting.None));
    }

    public static List<KeyValuePair<string, string>> Handle(string messageType, string json)
    {
        EnsureLoaded();
        List<KeyValuePair<string, string>> replies = new List<KeyValuePair<string, string>>();
        switch (messageType)
        {
            case "Login":
                replies.Add(Reply("ServerTime", new JObject { { "time_ms", NowMS() } }));
                replies.Add(Reply("Manifest", s_manifest));
                replies.Add(Reply("CoreData", s_coreData));
                replies.Add(Reply("Player", s_player));
                break;
            case "RequestPlayer":
                replies.Add(Reply("ServerTime", new JObject { { "time_ms", NowMS() } }));
                replies.Add(Reply("Player", s_player));
                break;
            default:
                s_received.Add(new KeyValuePair<string, string>(messageType, json));
                break;
        }
        return replies;
    }
}
