// Stand-in for the Facebook Unity SDK (Facebook.Unity: FB, its results and delegates), for the console port.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod { GET }

    public interface ILoginResult { string Error { get; } bool Cancelled { get; } }
    public interface IGraphResult { string Error { get; } string RawResult { get; } }

    internal class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
    }

    // Signed in and friends as the "facebook" part of the social data says; answers come a moment later, like the network's.
    public static class FB
    {
        private static bool? s_loggedIn;

        // Messages of the invites the game sent, in order.
        public static readonly List<string> AppRequests = new List<string>();

        public static bool IsLoggedIn
        {
            get { return s_loggedIn ?? SocialData.Flag("facebook", "logged_in"); }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            bool accepted = IsLoggedIn || SocialData.Flag("facebook", "accept_login");
            s_loggedIn = accepted;
            Result result = new Result { Error = accepted ? null : "login refused" };
            Engine.After(SocialData.c_replyDelay, () => callback(result));
        }

        public static void LogOut()
        {
            s_loggedIn = false;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Result result = new Result();
            if (!IsLoggedIn)
                result.Error = "not logged in";
            else if (!query.StartsWith("/me/friends"))
                result.Error = "unknown request " + query;
            else
                result.RawResult = new JObject { ["data"] = SocialData.Section("facebook")["friends"] ?? new JArray() }.ToString(Formatting.None);
            Engine.After(SocialData.c_replyDelay, () => callback(result));
        }

        public static void AppRequest(string message)
        {
            AppRequests.Add(message);
        }
    }
}
