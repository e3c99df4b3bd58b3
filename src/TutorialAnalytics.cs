/*
 * Tutorial analytics kept in PlayerPrefs. PrepareAnalytics arms a one-time report, and
 * SceneAnalytics sends each scene's time and records the last scene and the running total.
 * TrySendAnalytics then sends that summary once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class TutorialAnalytics {
    private static string TUTORIAL_ANALYTICS_LAST_SCENE_ID = "TutorialAnalyticsLastSceneId";
    private static string TUTORIAL_ANALYTICS_FINAL_SCENE_ID = "TutorialAnalyticsFinalSceneId";
    private static string TUTORIAL_ANALYTICS_TOTAL_TIME = "TutorialAnalyticsTotalTime";
    private static string TUTORIAL_ANALYTICS_SEND = "TutorialAnalyticsSend";

    private float totalTime = 0;

    public static void TrySendAnalytics() {
        // A flag of 0 means a report is pending, and the default of 1 for a missing key means none
        // is. The flag is reset first, so the summary goes out at most once per preparation.
        if (PlayerPrefs.GetInt(TUTORIAL_ANALYTICS_SEND, 1) == 0) {
            PlayerPrefs.SetInt(TUTORIAL_ANALYTICS_SEND, 1);

            // The different defaults, -2 and -1, keep missing keys from counting as a finished
            // tutorial. Example: five scenes give a final id of 4, so a last scene of 4 reports
            // scene_100 and a last scene of 2 reports scene_2.
            int finalSceneId = PlayerPrefs.GetInt(TUTORIAL_ANALYTICS_FINAL_SCENE_ID, -2);
            int lastSceneId = PlayerPrefs.GetInt(TUTORIAL_ANALYTICS_LAST_SCENE_ID, -1);
            float totalSceneTime = PlayerPrefs.GetFloat(TUTORIAL_ANALYTICS_TOTAL_TIME, 0);

            Analytics.CustomEvent("tutorialLastScene", new Dictionary<string, object>
            {
                {"sceneName", "scene_" + (lastSceneId == finalSceneId ? "100" : lastSceneId.ToString())},
                {"totalTime", totalSceneTime}
            });
        }
    }

    public void PrepareAnalytics(int scenesCount) {
        PlayerPrefs.SetInt(TUTORIAL_ANALYTICS_SEND, 0);
        // Scenes are counted from 0, so the last one has index scenesCount - 1.
        PlayerPrefs.SetInt(TUTORIAL_ANALYTICS_FINAL_SCENE_ID, scenesCount - 1);
    }

    public void SceneAnalytics(int sceneIndex, float timeSec) {
        Analytics.CustomEvent("tutorialTime", new Dictionary<string, object>
        {
            {"sceneName", "scene_" + sceneIndex},
            {"time", timeSec}
        });

        totalTime += timeSec;

        PlayerPrefs.SetInt(TUTORIAL_ANALYTICS_LAST_SCENE_ID, sceneIndex);
        PlayerPrefs.SetFloat(TUTORIAL_ANALYTICS_TOTAL_TIME, totalTime);
    }
}
