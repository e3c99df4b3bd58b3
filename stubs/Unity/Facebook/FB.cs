// Stand-in for Facebook.Unity: FB sign-in of a local user from FB_USER_ID / FB_USER_NAME ("First Last"); none set = cancelled.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod
    {
        GET
    }

    public interface ILoginResult
    {
        string Error { get; }
    }

    public interface IGraphResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        private class Result : ILoginResult, IGraphResult
        {
            public string Error { get; set; }
            public IDictionary<string, object> ResultDictionary { get; set; }
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
        }

        /// <summary>
        /// Shows no dialog: a non-empty FB_USER_ID sets a token, else the token stays unchanged;
        /// the result never carries an error.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var userId = Environment.GetEnvironmentVariable("FB_USER_ID");
            if (!string.IsNullOrEmpty(userId))
            {
                AccessToken.CurrentAccessToken = new AccessToken
                {
                    UserId = userId,
                    TokenString = "fb-token-" + userId,
                    Permissions = new List<string>(permissions ?? new string[0])
                };
            }
            callback?.Invoke(new Result());
        }

        /// <summary>
        /// Sends no request: only /me queries get an id and names, with FB_USER_NAME split at its
        /// first space ("A B C" gives A and "B C").
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var result = new Result();
            if (IsLoggedIn && query.StartsWith("/me"))
            {
                var name = (Environment.GetEnvironmentVariable("FB_USER_NAME") ?? string.Empty).Trim();
                var space = name.IndexOf(' ');
                result.ResultDictionary = new Dictionary<string, object>
                {
                    ["id"] = AccessToken.CurrentAccessToken.UserId,
                    ["first_name"] = space < 0 ? name : name.Substring(0, space),
                    ["last_name"] = space < 0 ? string.Empty : name.Substring(space + 1)
                };
            }
            callback?.Invoke(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }
    }
}
