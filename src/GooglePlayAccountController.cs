using System;

/// <summary>
/// A single lazily created instance.
/// </summary>
public class GooglePlayAccountController : IAccountController
{
    private static GooglePlayAccountController instance;
    
    public static GooglePlayAccountController Instance
    {
        get
        {
            if (instance == null)
                instance = new GooglePlayAccountController();

            return instance;
        }
    }

    public class UserInfo
    {
        public string userFullName;
        public string userId;

        public UserInfo(string name, string id)
        {
            userFullName = name;
            userId = id;
        }
    }

    private UserInfo userInfo;

    private bool lastAttemptSuccess = true;

    /// <summary>
    /// Linked only means a user record exists here. It can be restored from a saved session without
    /// any native sign-in, and IsAuthenticated asks the native side instead.
    /// </summary>
    public bool IsLinked()
    {
        return userInfo != null;
    }

    /// <summary>
    /// Name and id are restored only when the saved account is a Google one. Otherwise any previous
    /// user is cleared.
    /// </summary>
    public void LoadLastSession(GameAccountInfo data)
    {
        if (data.isGoogle)
        {
            userInfo = new UserInfo(data.googleUserName, data.googleUserId);
        }
        else
        {
            userInfo = null;
        }
    }

    public void Authenticate(Action<bool> callback)
    {
        var native = GooglePlayAccountNative.Instance;
        // When the native side is already signed in, user info is filled only if missing, and
        // success is reported without a native call.
        if (!native.IsAuthenticated())
        {

            // we should not call authenticate if last attempt was failed, cause Plugin doesnt know how to properly show error dialog
            // and we will be unable to interrput endless authentication-failed-authentication sequence
            // (well, for the first time plugin will gently show native error with complete localization, but after next try it will fail silently
            if (!lastAttemptSuccess)
            {
                callback(false);
            }
            else
            {
                native.Authenticate(success => {

                    if (success)
                    {
                        userInfo = new UserInfo(native.GetUserName(), native.GetUserId());
                    }

                    // This is the only place the flag changes. After one failure, every later call
                    // that needs a native sign-in reports false at once.
                    lastAttemptSuccess = success;
                    callback(success);
                });
            }
        }
        else
        {
            if (userInfo == null)
                userInfo = new UserInfo(native.GetUserName(), native.GetUserId());

            callback(true);
        }
    }

    public void SignOut()
    {
        // Local user info is cleared before the native sign-out.
        userInfo = null;

        GooglePlayAccountNative.Instance.SignOut();
    }

    public string GetAccessToken()
    {
        return string.Empty;
    }

    public string GetUserName()
    {
        return userInfo == null ? string.Empty : userInfo.userFullName;
    }

    public string GetUserId()
    {
        return userInfo == null ? string.Empty : userInfo.userId;
    }

    public bool IsAuthenticated()
    {
        return GooglePlayAccountNative.Instance.IsAuthenticated();
    }


    public bool IsPlatformEnabled()
    {
        return false;
    }
}
