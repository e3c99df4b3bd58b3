/*
 * Lazily created singleton that wraps the Facebook SDK and keeps the linked user's name and id in
 * userInfo. A null userInfo means no linked account, and the getters then return empty strings.
 * The caller runs InitFacebook first, then AuthenticateFacebook, which logs in with read
 * permissions and fetches the profile name through a Graph request. LoadLastSession restores the
 * user from saved account data without touching the SDK. Every public path reports back through
 * its callback, and user or status changes are raised through the two delegate fields.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FacebookAccountController : IAccountController
{
    /// <summary>
    /// Both delegates start as empty lambdas, so they can be invoked without a null check.
    /// </summary>
    public Action OnFacebookAuthenticateStatusChange = () => { };
    public Action<UserInfo, UserInfo> OnFacebookUserChange = (a, b) => { };

    public class UserInfo
    {
        public string fullName;
        public string userId;
    }

    private static FacebookAccountController instance;
    private UserInfo userInfo;

    public static FacebookAccountController Instance
    {
        get
        {
            // Created on first access and shared after that.
            if (instance == null) instance = new FacebookAccountController();
            return instance;
        }
    }

    public bool IsLinked()
    {
        return userInfo != null;
    }

    public void LoadLastSession(GameAccountInfo data)
    {
        // Restoring a Facebook session raises OnFacebookUserChange with the previous info.
        // Clearing it in the else branch raises nothing.
        if (data.isFB)
        {
            var old = userInfo;
            userInfo = new UserInfo
            {
                fullName = data.fbUserFullName,
                userId = data.fbUserId
            };
            OnFacebookUserChange(old, userInfo);
        }
        else userInfo = null;
    }

    public void InitFacebook(Action callback)
    {
        // The callback runs after init whether or not the SDK came up; OnFacebookInitCallback only
        // logs the outcome.
        if (!FB.IsInitialized)
        {
            FB.Init(() =>
            {
                OnFacebookInitCallback();
                callback();
            }, OnFacebookHideUnity);
        }
        else callback();
    }

    public void AuthenticateFacebook(Action callback)
    {
        // Without an initialized SDK the callback runs at once and no login is tried.
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            LoginFacebook(callback);
        }
        else callback();
    }

    private void OnFacebookInitCallback()
    {
        if (FB.IsInitialized)
            Debug.Log("The Facebook SDK is successfully initialized");
        else
            Debug.Log("Failed to Initialize the Facebook SDK");
    }

    private void OnFacebookHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
        }
        else
        {
        }
    }

    private void LoginFacebook(Action callback)
    {
        var permissions = new List<string> {"public_profile", "email", "user_friends"};
        FB.LogInWithReadPermissions(permissions, (res) => { AuthFacebookCallback(res, callback); });
    }

    public string GetAccessToken()
    {
        return AccessToken.CurrentAccessToken?.TokenString;
    }

    private void TryUpdateUserInfo(string fullName)
    {
        var token = AccessToken.CurrentAccessToken;
        if (token == null) return;
        // Replaces and announces the user only when something differs. For example, the same user
        // id with the name changed from "Ann Lee" to "Ann Smith" raises the event, and the same id
        // and name raise nothing.
        if (userInfo == null || userInfo.userId != token.UserId || userInfo.fullName != fullName)
        {
            var newInfo = new UserInfo {fullName = fullName, userId = token.UserId};
            var old = userInfo;
            userInfo = newInfo;
            OnFacebookUserChange(old, userInfo);
        }
    }

    private void AuthFacebookCallback(ILoginResult result, Action callback)
    {
        if (result.Error != null)
        {
            Debug.Log("Error Response: " + result.Error);
            callback();
        }
        else if (FB.IsLoggedIn)
        {
            var aToken = AccessToken.CurrentAccessToken;
            Debug.Log("Facebook: " + aToken.UserId);
            foreach (var perm in aToken.Permissions)
            {
                Debug.Log("Facebook: " + perm);
            }

            // In this branch the caller's callback waits for the profile reply. A status change is
            // raised after the name is stored, as well as the one at the end of the method.
            FB.API("/me?fields=first_name,last_name", HttpMethod.GET, infoResult =>
            {
                if (infoResult.ResultDictionary != null)
                {
                    var firstName = infoResult.ResultDictionary["first_name"].ToString();
                    var lastName = infoResult.ResultDictionary["last_name"].ToString();
                    TryUpdateUserInfo(firstName + " " + lastName);
                    OnFacebookAuthenticateStatusChange();
                }
                
                callback();
            });
        }
        else
        {
            Debug.Log("Facebook: User cancelled login");
            callback();
        }
        // Runs on every branch, so in the logged-in case listeners hear about the status before
        // the profile request returns.
        OnFacebookAuthenticateStatusChange();
    }

    public string GetUserName()
    {
        return userInfo == null ? string.Empty : userInfo.fullName;
    }

    public string GetUserId()
    {
        return userInfo == null ? string.Empty : userInfo.userId;
    }

    public bool IsFacebookUserAuthenticated()
    {
        return FB.IsLoggedIn && AccessToken.CurrentAccessToken != null;
    }

    public void SignOut()
    {
        // Clears the local user without raising OnFacebookUserChange; only the status event fires.
        userInfo = null;
        FB.LogOut();
        OnFacebookAuthenticateStatusChange();
    }

    public bool IsPlatformEnabled()
    {
        return true;
    }
}
