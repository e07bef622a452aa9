// Stand-in for Unity's Social API (UnityEngine.Social over Google Play Games / Game Center, with its local user and profiles), for the console port.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine
{
    public static class Social
    {
        public static readonly LocalUser localUser = new LocalUser();

        // How often the game asked for the platform's own screens.
        public static int AchievementsUIShown { get; private set; }
        public static int LeaderboardUIShown { get; private set; }

        public static void ShowAchievementsUI() { AchievementsUIShown++; }
        public static void ShowLeaderboardUI() { LeaderboardUIShown++; }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class UserProfile : IUserProfile
    {
        public UserProfile(string id, string userName, bool plays, uint elo)
        {
            this.id = id;
            this.userName = userName;
            this.plays = plays;
            this.elo = elo;
        }

        // What the platform's record of the friend says: plays this game, with this Elo.
        public bool plays { get; private set; }
        public uint elo { get; private set; }

        public string userName { get; private set; }
        public string id { get; private set; }
        public bool isFriend { get { return true; } }
        public UserState state { get { return UserState.Offline; } }
        public Texture2D image { get; } = new Texture2D(32, 32);
    }

    // Signed in and friends as the "google" part of the social data says; answers come a moment later, like the platform's.
    public class LocalUser
    {
        private bool? m_authenticated;

        public IUserProfile[] friends { get; private set; } = new IUserProfile[0];

        public bool authenticated
        {
            get { return m_authenticated ?? SocialData.Flag("google", "logged_in"); }
        }

        public void Authenticate(Action<bool> callback)
        {
            bool success = authenticated || SocialData.Flag("google", "accept_login");
            m_authenticated = success;
            Engine.After(SocialData.c_replyDelay, () => callback(success));
        }

        public void LoadFriends(Action<bool> callback)
        {
            bool success = authenticated;
            Engine.After(SocialData.c_replyDelay, () =>
            {
                JToken list = SocialData.Section("google")["friends"] ?? new JArray();
                friends = success ? list.Select(f => (IUserProfile)new UserProfile((string)f["id"], (string)f["name"], (bool?)f["plays"] ?? false, (uint?)f["elo"] ?? 0)).ToArray() : new IUserProfile[0];
                callback(success);
            });
        }
    }
}
