// Stand-in for the VK SDK bridge: VKUnity signs in a local user from VK_USER_ID / VK_USER_NAME ("First Last"); none set = cancelled.
using System;
using System.Collections.Generic;
using LitJson;
using Newtonsoft.Json;
using UnityEngine;

public delegate void InitVkHandlerDoneHandler(VKLoginState loginState);
public delegate void InitVkHandlerFailHandler(VKError error);
public delegate void LoginVKHandlerDoneHandler(VKAccessToken accessToken);
public delegate void LoginVKHandlerFailHandler(VKError error);
public delegate void DoUsersGetRequestCompleteHandler(VKResponse response);
public delegate void DoUsersGetRequestErrorHandler(VKError error);
public delegate void DoUsersGetRequestAttemptFailHandler(VKRequest request, int attemptNumber, int totalAttempts);
public delegate void VKAccessTokenChangedHandler(VKAccessToken oldToken, VKAccessToken newToken);

public enum VKScope
{
    friends,
    photos,
    wall,
    offline,
    email
}

public interface VKUnityPlugin
{
    void InitPlugin();
    void InitUnity(int appId, InitVkHandlerDoneHandler initVkHandlerDoneHandler, InitVkHandlerFailHandler initVkHandlerFailHandler);
    void LoginVK(List<VKScope> scopeList, LoginVKHandlerDoneHandler loginVKHandlerDoneHandler, LoginVKHandlerFailHandler loginVKHandlerFailHandler);
    void DoUsersGetRequest(DoUsersGetRequestCompleteHandler completeCallback, DoUsersGetRequestErrorHandler errorCallback,
        DoUsersGetRequestAttemptFailHandler attemptFailedCallback, params string[] args);
    VKAccessToken GetVKAccessToken();
    void RegisterAccessTokenTracker(VKAccessTokenChangedHandler accessTokenChangedHandler);
    void LogoutVK();
}

public class VKUnity : MonoBehaviour
{
    private VKAccessToken _accessToken;

    private static string UserId => Environment.GetEnvironmentVariable("VK_USER_ID");

    public void InitUnity(InitVkHandlerDoneHandler done, InitVkHandlerFailHandler fail)
    {
        if (string.IsNullOrEmpty(UserId))
        {
            fail(new VKError { errorMessage = "cancelled" });
            return;
        }
        done(new VKLoginState());
    }

    public void LoginVK(LoginVKHandlerDoneHandler done, LoginVKHandlerFailHandler fail)
    {
        var userId = UserId;
        if (string.IsNullOrEmpty(userId))
        {
            fail(new VKError { errorMessage = "cancelled" });
            return;
        }
        _accessToken = new VKAccessToken { accessToken = "vk-token-" + userId, userId = userId };
        done(_accessToken);
    }

    public void DoUsersGetRequest(DoUsersGetRequestCompleteHandler complete, DoUsersGetRequestErrorHandler error,
        DoUsersGetRequestAttemptFailHandler attemptFail, params string[] args)
    {
        if (_accessToken == null)
        {
            error(new VKError { errorMessage = "not logged in" });
            return;
        }
        // Unlike the VK API's users.get, which fetches the users and fields named in args from VK,
        // this stub ignores args and attemptFail and answers with one user built from VK_USER_NAME
        // split at the first space: "Ann Lee" gives first_name Ann and last_name Lee.
        var name = (Environment.GetEnvironmentVariable("VK_USER_NAME") ?? string.Empty).Trim();
        var space = name.IndexOf(' ');
        var user = new Dictionary<string, object>
        {
            ["id"] = _accessToken.userId,
            ["first_name"] = space < 0 ? name : name.Substring(0, space),
            ["last_name"] = space < 0 ? string.Empty : name.Substring(space + 1)
        };
        var json = JsonConvert.SerializeObject(new Dictionary<string, object> { ["response"] = new[] { user } });
        complete(new VKResponse { json = JsonMapper.ToObject(json) });
    }

    public VKAccessToken GetVKAccessToken()
    {
        return _accessToken;
    }

    public void LogoutVK()
    {
        _accessToken = null;
    }
}
