// Stand-in for GooglePlayGames: PlayGamesPlatform (Activate, SignOut of Social.localUser, leaderboard UI printed).
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public void SignOut()
        {
            Social.LocalUser.SignOut();
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
            // Only prints the id; no leaderboard screen appears.
            System.Console.WriteLine("ShowLeaderboardUI " + leaderboardId);
        }
    }
}
