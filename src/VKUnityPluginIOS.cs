/*
 * iOS login for VK through an in-app web view. LoginVK opens the OAuth page, and the navigation
 * callback waits for the blank redirect page and parses the token and user id from its fragment.
 * DoUsersGetRequest then uses that token for a users.get call. The token is held only in memory,
 * and LogoutVK clears it locally. InitUnity just records the app id and reports an Unknown login
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VKUnityPluginIOS : MonoBehaviour, VKUnityPlugin {
    public const string OAUTH_BLANK = "https://oauth.vk.com/blank.html";

    public const string OAUTH_URL =
        "https://oauth.vk.com/authorize?client_id=CLIENT_ID&scope=SCOPE&redirect_uri=https://oauth.vk.com/blank.html&response_type=token&display=mobile";

    public const string USERS_GET_URL =
        "https://api.vk.com/method/users.get?access_token=ACCESS_TOKEN&v=5.52";

    private VKAccessToken accessToken = null;
    private int appId;
    private WebViewObject webViewObject;

    /// <summary>
    /// Creates a child GameObject under the parent and attaches the plugin to it.
    /// </summary>
    public static VKUnityPluginIOS MakePlugin(GameObject parentObject) {
        var go = new GameObject("VKUnityIOS");
        go.transform.parent = parentObject.transform;
        return go.AddComponent<VKUnityPluginIOS>();
    }

    public void InitPlugin() {
    }

    public void
        InitUnity(int appId, InitVkHandlerDoneHandler initVkHandlerDoneHandler,
                  InitVkHandlerFailHandler initVkHandlerFailHandler) {
        this.appId = appId;


        // Always reports success at once. The fail handler is never called.
        initVkHandlerDoneHandler(new VKLoginState());
    }

    private void LoginWebView(List<VKScope> scopeList, Action success, Action failed) {
        webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
        webViewObject.Init((url) =>
        {
            // Blank-page URLs are logged without their fragment, which carries the token.
            Debug.Log("Url: " + (url.StartsWith(OAUTH_BLANK) ? OAUTH_BLANK : url));
            // Navigation to the authorize page is ignored. Only the blank redirect ends the flow.
            if (url.StartsWith("https://oauth.vk.com/authorize"))
                return;

            if (url.StartsWith(OAUTH_BLANK)) {
                if (ParseWebViewUrl(url))
                    success();
                else
                    failed();
                // The web view is destroyed after either outcome.
                Destroy(webViewObject.gameObject);
            }
        });

        string scopeStr = "";
        // Joins scope names with commas, so scopes A and B give "A,B".
        foreach (var scope in scopeList)
            scopeStr += (scopeStr.Length > 0 ? "," : "") + scope.ToString();

        // Fills the CLIENT_ID and SCOPE placeholders in the URL template.
        string oauth_url = OAUTH_URL.Replace("CLIENT_ID", appId.ToString());
        oauth_url = oauth_url.Replace("SCOPE", scopeStr);
        Debug.Log("oauth_url: " + oauth_url);
        // Leaves a sixth of the screen width on each side and 10 pixels at the top and bottom.
        webViewObject.SetMargins(Screen.width / 6, 10, Screen.width / 6, 10);
        webViewObject.SetVisibility(true);
        webViewObject.LoadURL(oauth_url);
    }

    private bool ParseWebViewUrl(string url) {
        if (url.StartsWith(OAUTH_BLANK)) {
            // Drops the page prefix and the #, so only the fragment's key=value pairs remain.
            string exit_url = url.Replace("https://oauth.vk.com/blank.html#", "");
            var paramMap = ParseUriParams(exit_url);
            // answer error
            if (paramMap.ContainsKey("error")) {
                return false;
            }

            // A token also needs a user_id in the same fragment, or the lookup throws. A fragment
            // with neither error nor token counts as a failure.
            if (paramMap.ContainsKey("access_token")) {
                accessToken = new VKAccessToken();
                accessToken.accessToken = paramMap["access_token"];
                accessToken.userId = paramMap["user_id"];
                return true;
            }
        }
        return false;
    }

    private Dictionary<string, string> ParseUriParams(string url) {
        Dictionary<string, string> result = new Dictionary<string, string>();
        string[] paramStrings = url.Split('&');
        foreach (var paramString in paramStrings) {
            // Each pair needs an '=', and the value is everything after the first one. A repeated
            // key makes Add throw.
            string key = paramString.Substring(0, paramString.IndexOf("="));
            string value = paramString.Substring(key.Length + 1);
            result.Add(key, value);
        }
        return result;
    }

    public void LoginVK(List<VKScope> scopeList, LoginVKHandlerDoneHandler loginVKHandlerDoneHandler,
                            LoginVKHandlerFailHandler loginVKHandlerFailHandler) {
        LoginWebView(scopeList, () =>
        {
            loginVKHandlerDoneHandler(accessToken);
        }, () =>
        {
            VKError error = new VKError();
            error.errorMessage = "error";
            loginVKHandlerFailHandler(error);
        });
    }

    public void DoUsersGetRequest(DoUsersGetRequestCompleteHandler completeCallback,
                                      DoUsersGetRequestErrorHandler errorCallback,
                                      DoUsersGetRequestAttemptFailHandler attemptFailedCallback, params string[] args) {
        // Needs a completed login, since accessToken is dereferenced here.
        StartCoroutine(WWWCall(USERS_GET_URL.Replace("ACCESS_TOKEN", accessToken.accessToken), (response) =>
        {
            VKResponse vkResponse = new VKResponse();
            vkResponse.json = LitJson.JsonMapper.ToObject(response);
            completeCallback(vkResponse);
        }, (error) =>
        {
            VKError vkError = new VKError();
            vkError.errorMessage = error;
            errorCallback(vkError);
        }));
    }

    public VKAccessToken GetVKAccessToken() {
        return accessToken;
    }

    public void RegisterAccessTokenTracker(VKAccessTokenChangedHandler accessTokenChangedHandler) {
    }

    public void LogoutVK() {
        accessToken = null;
    }

    private IEnumerator WWWCall(string url, Action<string> callback, Action<string> errorCallback) {
        using var www = new WWW(url);
        yield return www;
        // A non-empty error goes to the error callback. Otherwise the body text is passed on, and
        // the using statement disposes the request when the coroutine ends.
        if (!string.IsNullOrEmpty(www.error))
            errorCallback(www.error);
        else
            callback(www.text);
    }
}
