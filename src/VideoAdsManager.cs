/*
 * Keeps a single Unity Ads component and plays rewarded videos for callers. Awake destroys any
 * duplicate, and Start initializes the Ads SDK. ShowAds plays the "rewardedVideo" placement and
 * reports through the caller's callback: true only for a finished view, false for skipped, failed
 * or not-ready.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

public class VideoAdsManager : MonoBehaviour
{
    #region Properties

    private const string unityId = "UNITY_ADS_GAME_ID";

    /// <summary>
    /// Holds the callback for the ad in progress; a second ShowAds before a result replaces it.
    /// </summary>
    private static Action<bool> _hadleShow;
    private static VideoAdsManager instance;

    #endregion


    #region Unity_Callbacks

    private void Awake()
    {
        if (instance != null)
        {
            // A later copy destroys its own GameObject, so the first instance stays the one in
            // use.
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    private void Start()
    {
        Advertisement.Initialize(unityId);
    }

    #endregion


    #region Static_Methods

    private static bool Available()
    {
        return Advertisement.IsReady("rewardedVideoZone");
    }

    public static void ShowAds(Action<bool> callBack)
    {
        if (Advertisement.IsReady("rewardedVideo"))
        {
            _hadleShow = callBack;
            var options = new ShowOptions {resultCallback = HandleShowResult};
            Advertisement.Show("rewardedVideo", options);
        }
        else
        {
            Debug.LogWarning("Unity ads not ready");
            // When no ad is ready, the caller hears false right away.
            callBack?.Invoke(false);
        }
    }

    private static void HandleShowResult(ShowResult result)
    {
        // Each result is logged and maps to one callback value; only Finished grants true.
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                _hadleShow?.Invoke(true);
                break;
            case ShowResult.Skipped:
                Debug.LogWarning("The ad was skipped before reaching the end.");
                _hadleShow?.Invoke(false);
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                _hadleShow?.Invoke(false);
                break;
        }
    }

    #endregion
}
