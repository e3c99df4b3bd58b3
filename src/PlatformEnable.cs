/*
 * Deactivates its GameObject on enable, depending on whether the checked platform is listed in
 * IfPlatforms and on thenEnable. OnEnable checks against UNITY_ANDROID.
 */
using System;
using UnityEngine;

public class PlatformEnable : MonoBehaviour
{
    public bool thenEnable=true;
    public Platform[] IfPlatforms;

    [Serializable]
    public enum Platform
    {
        UNITY_IOS,
        UNITY_ANDROID,
        UNITY_WEBGL,
        UNITY_ANYOTHER=99
    }

    void OnEnable()
    {
        CheckAndDisable(Platform.UNITY_ANDROID);
    }
    private void CheckAndDisable(Platform currentPlatform)
    {
        // Listed with thenEnable true, or unlisted with it false, keeps the object; the other two
        // cases deactivate it.
        if(Array.IndexOf<Platform>(IfPlatforms,currentPlatform)>=0)
        {
            if (thenEnable) return;
            gameObject.SetActive(false);
            return;
        }
        
        if (!thenEnable) return;
        gameObject.SetActive(false);
    }
}
