// Stand-in for the accounts the social services (Facebook, Google Play) hold for the player, read from Social/data/social.json, for the console port.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

// Each service's part of the file: {"logged_in": bool, "accept_login": bool, "friends": [{"id", "name"}]}; a Google friend
// also says whether the friend plays the game ("plays") and the friend's Elo ("elo").
internal static class SocialData
{
    internal const float c_replyDelay = 0.1f;
    private static JObject s_data;

    internal static JToken Section(string service)
    {
        if (s_data == null)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Social", "data", "social.json");
            s_data = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }
        return s_data[service] ?? new JObject();
    }

    internal static bool Flag(string service, string name)
    {
        return (bool?)Section(service)[name] ?? false;
    }
}
