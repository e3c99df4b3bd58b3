// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: a local user from GP_USER_ID / GP_USER_NAME; scores are printed.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
        string userName { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    internal class LocalUser : ILocalUser
    {
        public string id { get; private set; }
        public string userName { get; private set; }
        public bool authenticated { get; private set; }

        /// <summary>
        /// Signs in from GP_USER_ID rather than through the active social platform, as Unity does.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            var userId = Environment.GetEnvironmentVariable("GP_USER_ID");
            if (!string.IsNullOrEmpty(userId))
            {
                id = userId;
                userName = Environment.GetEnvironmentVariable("GP_USER_NAME") ?? string.Empty;
                authenticated = true;
            }
            callback?.Invoke(authenticated);
        }

        internal void SignOut()
        {
            id = null;
            userName = null;
            authenticated = false;
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        internal static readonly LocalUser LocalUser = new LocalUser();

        public static ILocalUser localUser => LocalUser;

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            System.Console.WriteLine($"ReportScore {board} {score}");
            // Always reports success and sends nothing, unlike Unity, which hands the score to the
            // active social platform.
            callback?.Invoke(true);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            System.Console.WriteLine($"ReportProgress {achievementID} {progress.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            callback?.Invoke(true);
        }
    }
}
