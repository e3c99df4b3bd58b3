/*
 * Holds the Apple account identity restored from a saved game session and exposes it through
 * IAccountController. LoadLastSession fills or clears the cached UserInfo from GameAccountInfo,
 * IsLinked and the name and id getters read that cache, and SignOut clears it. IsAuthenticated is
 * passed to the GameCenterAppleAccountNative singleton, while Authenticate reports false to its
 * callback without any native call, and IsPlatformEnabled reports false.
 */
using System;
using UnityEngine;

public class AppleGameCenterAccountController : IAccountController
{
    private static AppleGameCenterAccountController _instance;

    public static AppleGameCenterAccountController Instance
    {
        get
        {
            if (_instance == null)
                _instance = new AppleGameCenterAccountController();
            return _instance;
        }
    }

    public class UserInfo
    {
        public readonly string UserFullName;
        public readonly string UserId;

        public UserInfo(string name, string id)
        {
            UserFullName = name;
            UserId = id;
        }
    }

    private UserInfo _userInfo;

    private bool _lastAttemptSuccess = true;

    public bool IsLinked()
    {
        return _userInfo != null;
    }

    public void LoadLastSession(GameAccountInfo data)
    {
        if (data.isApple)
        {
            _userInfo = new UserInfo(data.appleUserDisplayName, data.appleUserId);
        }
        else
        {
            _userInfo = null;
        }
    }

    public void Authenticate(bool isLinking, Action<bool> callback)
    {
        callback(false);
    }

    public bool IsAuthenticated()
    {
        return GameCenterAppleAccountNative.Instance.IsAuthenticated();
    }

    public string GetAccessToken()
    {
        return "";
    }

    public string GetUserName()
    {
        // Unlinked state yields an empty string rather than null, so callers need no null check;
        // GetUserId does the same.
        return _userInfo == null ? string.Empty : _userInfo.UserFullName;
    }

    public string GetUserId()
    {
        return _userInfo == null ? string.Empty : _userInfo.UserId;
    }

    public void SignOut()
    {
        _userInfo = null;
    }

    public bool IsPlatformEnabled()
    {
        return false;
    }
}
