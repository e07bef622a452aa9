/*
 * Links the game to Facebook and to the device's game platform. A Facebook login asks for profile
 * and friends read permissions, and on success fetches /me/friends into FacebookFriends, keyed by
 * id. Events report each outcome, and a logout clears the friends. On the platform side, Unity's
 * Social API signs in and then fills PlatformFriends. ForceReauthenicateOnResume arms a flag that
 * OnApplicationPause uses on the next resume to sign in again. Invites go out as a Facebook app
 * request or as an sms: URL opened by the OS.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

// The game's door to the social services: Facebook (login, friends, invites) and the device's game
// platform (Google Play Games, or GameCircle on Amazon devices) through Unity's Social API.
public class SocialController : MonoSingleton<SocialController>
{
    public class FacebookFriend
    {
        public string id;
        public string name;
    }

    public event Action<bool> OnFacebookLogin;
    public event Action OnFacebookFriendsRetrieved;
    public event Action OnFacbookFriendsFailed;
    public event Action OnFacebookLoggedOut;

    public Dictionary<string, FacebookFriend> FacebookFriends = new Dictionary<string, FacebookFriend>();
    public List<DkUserProfile> PlatformFriends = new List<DkUserProfile>();

    /// <summary>
    /// Set by ForceReauthenicateOnResume and cleared by OnApplicationPause on the first resume
    /// after that.
    /// </summary>
    private bool m_reauthenticateOnResume;

    public static bool isDeviceAmazon()
    {
        // Matches only on the device model's prefix, ignoring case.
        return SystemInfo.deviceModel.StartsWith("Amazon", StringComparison.OrdinalIgnoreCase);
    }

    public bool FacebookAuthenticated
    {
        get { return FB.IsLoggedIn; }
    }

    public bool HasFacebookFriends
    {
        get { return FacebookFriends.Count > 0; }
    }

    public bool GC_HasFriends
    {
        get { return PlatformFriends.Count > 0; }
    }

    public bool GC_IsUserAuthenticated()
    {
        return Social.localUser.authenticated;
    }

    public void FacebookLogin()
    {
        FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, result =>
        {
            // Success needs all three checks: logged in, no error text and not cancelled.
            // Otherwise listeners get false and no friend load starts.
            bool success = FB.IsLoggedIn && string.IsNullOrEmpty(result.Error) && !result.Cancelled;
            if (OnFacebookLogin != null)
            {
                OnFacebookLogin(success);
            }
            if (success)
            {
                FacebookLoadFriends();
            }
        });
    }

    public void FacebookLogout()
    {
        FB.LogOut();
        // Clearing the friends makes HasFacebookFriends false after a logout.
        FacebookFriends.Clear();
        if (OnFacebookLoggedOut != null)
        {
            OnFacebookLoggedOut();
        }
    }

    public void FacebookLoadFriends()
    {
        FB.API("/me/friends?fields=id,name", HttpMethod.GET, result =>
        {
            // On an error the old friend list stays as it was, and only the failure event fires.
            if (!string.IsNullOrEmpty(result.Error))
            {
                if (OnFacbookFriendsFailed != null)
                {
                    OnFacbookFriendsFailed();
                }
                return;
            }

            // The list is cleared only after a successful reply. If the reply has no "data" array,
            // the list stays empty and the retrieved event still fires.
            FacebookFriends.Clear();
            JToken data = JObject.Parse(result.RawResult)["data"];
            if (data != null)
            {
                foreach (JToken entry in data)
                {
                    FacebookFriend friend = new FacebookFriend { id = (string)entry["id"], name = (string)entry["name"] };
                    // Entries are keyed by id, so a repeated id keeps the later entry's name.
                    FacebookFriends[friend.id] = friend;
                }
            }
            if (OnFacebookFriendsRetrieved != null)
            {
                OnFacebookFriendsRetrieved();
            }
        });
    }

    public void InviteFacebookFriends(string message)
    {
        FB.AppRequest(message);
    }

    // Signs in to the device's game platform again and reloads its friends.
    public void ReauthenticateAndroidPlatformServices()
    {
        Social.localUser.Authenticate(success =>
        {
            if (success)
            {
                GC_LoadFriends();
            }
        });
    }

    // The sign-in screen of the platform sends the game to the background; sign in again when it comes back.
    public void ForceReauthenicateOnResume()
    {
        m_reauthenticateOnResume = true;
    }

    private void OnApplicationPause(bool paused)
    {
        if (!paused && m_reauthenticateOnResume)
        {
            // The flag is cleared before signing in, so one resume starts at most one sign-in.
            m_reauthenticateOnResume = false;
            ReauthenticateAndroidPlatformServices();
        }
    }

    private void GC_LoadFriends()
    {
        Social.localUser.LoadFriends(success =>
        {
            // The list is cleared before success is checked, so a failed load leaves it empty
            // rather than stale.
            PlatformFriends.Clear();
            if (success)
            {
                foreach (UserProfile profile in Social.localUser.friends)
                {
                    // the platform's record says whether the friend plays this game, and the friend's Elo
                    PlatformFriends.Add(new DkUserProfile(profile.elo, profile, profile.plays));
                }
            }
        });
    }

    public void GC_InviteFriends(string message)
    {
        // The message is percent-escaped so spaces and symbols survive in the URL's body
        // parameter.
        Application.OpenURL("sms:?body=" + Uri.EscapeDataString(message));
    }

    public void GC_ShowLeaderboardUI()
    {
        Social.ShowLeaderboardUI();
    }

    public void GC_ShowAchievementUI()
    {
        Social.ShowAchievementsUI();
    }
}
