/*
 * Wraps the single VKUnity component found in the scene to initialise VK, log in, fetch the user's
 * name and log out, keeping the last known user in userInfo. Listeners follow it through
 * OnVKAuthenticateStatusChange and through OnVKUserChange, which fires with old and new info when
 * the user changes. AuthenticateVK only invokes its callback until InitVK has succeeded. Linking,
 * meaning userInfo is present, is tracked apart from authentication, meaning a token is present.
 */
using System;
using System.Runtime.CompilerServices;
using LitJson;
using UnityEngine;

public class VKResponse
{
    public JsonData json;
}



public class VKAccountController : IAccountController
{
    private bool initVKUnity = false;

    public VKUnity vkUnity;

    private static VKAccountController instance;

    public static VKAccountController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new VKAccountController();
            }

            return instance;
        }
    }

    public bool IsInit
    {
        get
        {
            return initVKUnity;
        }
    }

    public Action OnVKAuthenticateStatusChange = delegate { };
    public Action<UserInfo, UserInfo> OnVKUserChange = delegate(UserInfo oldInfo, UserInfo newInfo) { };

    VKAccountController()
    {
        // Finding zero or several VKUnity objects only logs an error. The first one is used, or
        // null, and the methods that check for a null vkUnity then return early.
        var vks = (VKUnity[]) UnityEngine.Object.FindObjectsOfType(typeof(VKUnity));
        if (vks.Length != 1)
        {
            Debug.LogError("VKUnity script count on scene != 1");
        }
        vkUnity = vks.Length > 0 ? vks[0] : null;
    }

    public bool IsLinked()
    {
        return userInfo != null;
    }
    public void LoadLastSession(GameAccountInfo data)
    {
        // Restores the saved VK user and fires OnVKUserChange. A non-VK account clears userInfo
        // without firing it.
        if (data.isVK)
        {
            var prevUserInfo = this.userInfo;

            userInfo = new UserInfo();
            userInfo.userFullName = data.vkUserFullName;
            userInfo.userId = data.vkUserId;
            OnVKUserChange(prevUserInfo, userInfo);
        }
        else
        {
            userInfo = null;
        }
    }

    public void InitVK(
        Action callback 
    )
    {
        // With no VKUnity, the callback is never invoked.
        if (vkUnity == null) return;

        if (!initVKUnity)
        {
            vkUnity.InitUnity(
                (VKLoginState loginState) =>
                {
                    // Only success sets the flag, so after a failure the next call tries InitUnity
                    // again. Both paths fire the status event and then the callback.
                    initVKUnity = true;
                    
                    OnVKAuthenticateStatusChange();
                    callback();
                },
                (VKError error) =>
                {
                    OnVKAuthenticateStatusChange();
                    callback();
                    
                }
            );
        }
        else
        {
            callback();
        }
    }

    public class UserInfo
    {
        public string userFullName;
        public string userId;
    }

    UserInfo userInfo;
    void TryUpdateUserInfo(string userFullName)
    {


        var vkAccessToken = vkUnity.GetVKAccessToken();
        if (vkAccessToken == null) return;

        // Example: a stored id 1 and name A B, with a token for id 1 and the name A B, fires
        // nothing. The name A C replaces userInfo and fires OnVKUserChange(old, new).
        if (userInfo == null || (userInfo.userId != vkAccessToken.userId || userInfo.userFullName != userFullName))
        {
                var newUserInfo = new UserInfo();
                newUserInfo.userFullName = userFullName;
                newUserInfo.userId = vkAccessToken.userId;
                var prevUserInfo = userInfo;
                userInfo = newUserInfo;
                OnVKUserChange(prevUserInfo, userInfo);

        }

    }

    public void AuthenticateVK(
        Action callback 
    )
    {
        if (vkUnity == null) return;

        if (initVKUnity)
        {
            // An already authenticated user is signed out first, which clears userInfo and fires
            // the status event before the new login.
            if (IsVKUserAuthenticated())
            {
                SignOut();
            }

            vkUnity.LoginVK(
                (accessToken) =>
                {
                    Debug.Log("vkUnity.LoginVK -> done");
                    // The users request asks for uid, first_name and last_name. Its callbacks, not
                    // the login callback, invoke callback.
                    vkUnity.DoUsersGetRequest(
                        (response) =>
                        {
                            Debug.Log("vkUnity.DoUsersGetRequest -> done : " + (response != null));

                            if (response != null)
                            {
                                var usersResponse = JsonMapper.ToObject<VKResponseObject>(response.json.ToJson());
                                Debug.Log("vkUnity.DoUsersGetRequest -> json : " + response.json.ToJson());
                                // A null response or an empty list still ends in callback but
                                // leaves userInfo as it was.
                                if (usersResponse.response.Count > 0)
                                {
                                    var firstName = usersResponse.response[0]["first_name"].ToString();
                                    var lastName = usersResponse.response[0]["last_name"].ToString();
                                    TryUpdateUserInfo(firstName + " " + lastName);

                                    OnVKAuthenticateStatusChange();
                                }
                            }

                            callback();
                        },
                        (error) =>
                        {
                            Debug.Log("vkUnity.DoUsersGetRequest -> fail : " + error.errorMessage);
                            callback();
                        },
                        (request, attemptNumber, totalAttempts) =>
                        {
                        },
                        "fields", "uid,first_name,last_name");

                    // This status event fires as soon as the request is issued, in addition to the
                    // one after a successful users reply.
                    OnVKAuthenticateStatusChange();
                },
                (error) =>
                {
                    OnVKAuthenticateStatusChange();
                    callback();
                });
        }
        else
        {
            callback();
        }
    }

    public void SignOut()
    {
        userInfo = null;
        // Clearing userInfo here does not fire OnVKUserChange.
        vkUnity.LogoutVK();
        OnVKAuthenticateStatusChange();
    }

    public string GetUserName()
    {
        // With no user linked, both getters return empty strings, not null.
        return userInfo == null ? string.Empty : userInfo.userFullName;
    }

    public string GetUserId()
    {
        return userInfo == null ? string.Empty : userInfo.userId;
    }

    public string GetAccessToken()
    {
        // Null means there is no VKUnity or no token.
        if (vkUnity == null) return null;

        var accessToken = vkUnity.GetVKAccessToken();
        if (accessToken == null) return null;

        return accessToken.accessToken;
    }

    public bool IsVKUserAuthenticated()
    {
        if (vkUnity == null) return false;

        // True whenever a token exists, whether or not userInfo has been filled.
        return vkUnity.GetVKAccessToken() != null;
    }

    #region IAccountProvider

    public bool IsPlatformEnabled()
    {
        return true;
    }

    #endregion
}
