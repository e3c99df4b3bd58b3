/*
 * Reports a score to a Google Play leaderboard and unlocks mass achievements, each action waiting
 * on TryInitGooglePlay to confirm sign-in first. Unlocked achievements are flagged in PlayerPrefs
 * so later commits skip them, and one instance survives scene loads.
 */
using System;
using GooglePlayGames;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    private static AchievementManager instance;

    void Awake()
    {
        // A later copy destroys its whole GameObject, so the first instance stays the one
        // GetInstance returns; DontDestroyOnLoad keeps that instance alive across scene loads.
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(this);
        }
    }

    public static AchievementManager GetInstance()
    {
        return instance;
    }

    public void CommitScore(int score)
    {
        // If sign-in fails, neither the achievements nor the score are sent.
        TryInitGooglePlay(successFlag => {
            if (!successFlag) return;
                SaveMassAchievements(score);

                Social.ReportScore(score, "YOUR_SCORE_LEADERBOARD_ID", success => { });
        });
    }

    public void ShowScoreLeaderBoard()
    {
        TryInitGooglePlay(success => {
            if (success) PlayGamesPlatform.Instance.ShowLeaderboardUI("YOUR_SCORE_LEADERBOARD_ID");
        });
    }

    /// <summary>
    /// Thresholds are checked independently, so a mass of 9000 unlocks the 1000, 3000 and 8000
    /// achievements in one call.
    /// </summary>
    private void SaveMassAchievements(int mass)
    {
        if (mass >= 1000)
            UnlockAchievement("YOUR_MASS_1000_ACHIEVEMENT_ID");
        if (mass >= 3000)
            UnlockAchievement("YOUR_MASS_3000_ACHIEVEMENT_ID");
        if (mass >= 8000)
            UnlockAchievement("YOUR_MASS_8000_ACHIEVEMENT_ID");
        if (mass >= 15000)
            UnlockAchievement("YOUR_MASS_15000_ACHIEVEMENT_ID");
        if (mass >= 25000)
            UnlockAchievement("YOUR_MASS_25000_ACHIEVEMENT_ID");
    }
    
    private void UnlockAchievement(string achKey)
    {
        // The flag is written only after a successful report, so a failed unlock is tried again on
        // a later commit.
        var unlocked = PlayerPrefs.GetInt("achievement_" + achKey, 0) == 1;
        if (unlocked) return;

        TryInitGooglePlay(successFlag => {
            Social.ReportProgress(achKey, 100.0f, success => {
                if (success)
                    PlayerPrefs.SetInt("achievement_" + achKey, 1);
            });
        });
    }
    
    /// <summary>
    /// When already authenticated the callback runs at once with true; otherwise it is handed to
    /// Authenticate and runs whenever that finishes.
    /// </summary>
    private void TryInitGooglePlay(Action<bool> callback)
    {
        if (!AccountManager.Instance.GooglePlayController.IsAuthenticated())
        {
            AccountManager.Instance.GooglePlayController.Authenticate(callback);
        }
        else
        {
            callback.Invoke(true);
        }
    }

    private void TryInitAppleCenter(Action<bool> callback)
    {
        if (!AccountManager.Instance.AppleGameController.IsAuthenticated()) {
            AccountManager.Instance.AppleGameController.Authenticate(false, callback);

        }
        else
        {
            callback.Invoke(true);
        }
    }
}

public class VKRequest
{
    public string methodName;
    public bool secure;
}
