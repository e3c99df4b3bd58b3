using System;
using System.Collections;
using ExEvent;
using Managers;
using Network;
using Scriptable;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class SocialWebManager : EventBehaviour
{
	private const string VK_HTTPS_SECURE_REDIRECT = "https://social-redirect.example/vk_secure_redirect.php";
	
    private static int bestScoreEverPostedInSession = 0;

    public int Width = 900;
    public int Height = 600;
    
    [Serializable]
    private class VkInfo
    {
        public string user_id;
        public string access_token;
    }

    private VkInfo _vkInfo = null;

    private static SocialWebManager instance;

    public static int Referer = 0;
	private static bool isReady = false;
	private static bool isSocial = false;
	public static bool IsReady { get { return isReady; } }
	public static bool IsSocial { get { return isSocial; } }

    private static bool captureScreenshot = false;
    private static int nextCaptureScore = 0;
	private static float lastCaptureTime = 0;
	
	private static int lastScore = 0;

    private static RenderTexture _renderTexture = null;
    private static Texture2D _screenShotTexture;

    public Camera ScoreShareCamera;
    public Camera BattleCamera;
    public GameObject ShareRoot;
    public Text ScoreText;

    private bool _waitingForList = false;

    private static bool IsVK()
    {
        return false;
    }

    private static string GetVKInfo()
    {
        return "";
    }

    private static string GetVKWallUploadUrl()
    {
        return "";
    }

    private static void PostVKWall(string photo, string server, string hash, string message, int playerId)
    {
    }

    private static string GetVKRef()
    {
        return "";
    }

    private void Awake()
    {
        base.Awake();
        instance = this;
#if !UNITY_WEBGL || UNITY_EDITOR
        isSocial = false;
        isReady = true;
        ScoreShareCamera.gameObject.SetActive(false);
        ShareRoot.SetActive(false);
        gameObject.SetActive(false);
        Debug.Log("Social: Not supported platform");
#endif
    }

	private void Start ()
    {
        ScoreShareCamera.enabled = false;
		if (IsVK ())
        {
            ScoreShareCamera.gameObject.SetActive(true);
            if(_renderTexture == null) _renderTexture = new RenderTexture (Width, Height, 24);
            ScoreShareCamera.targetTexture = _renderTexture;
            isSocial = true;
            AuthVK ();
            return;
        }

        isSocial = false;
        ScoreShareCamera.gameObject.SetActive(false);
        ShareRoot.SetActive(false);
        Debug.Log("Not social");
        gameObject.SetActive(false);
        ExEvent.SocialEvents.SocialFinishedAuth.Call();
    }
	
	private void AuthVK()
    {
        LoadingPopup.Show();
        string info = GetVKInfo();
	    string refer = GetVKRef();
	    if (!string.IsNullOrEmpty(refer)) int.TryParse(refer, out Referer);
		_vkInfo = JsonUtility.FromJson<VkInfo>(info);
	    _waitingForList = true;
	    ServerListManager.GetInstance();
	}

	[ExEventHandler(typeof(ExEvent.NetworkEvents.ServerList), OnlyIfEnabled = true)]
	private void OnServerList(ExEvent.NetworkEvents.ServerList e)
	{
		if (!_waitingForList || _vkInfo == null) return;
		_waitingForList = false;
		if (e.State != ServerListState.SUCCESS) return;
		var server = ServersHolder.GetServerToConnect();
		StartCoroutine(GetVKAccessToken(server.https, _vkInfo));
	}

	private IEnumerator GetVKAccessToken(string serverAddress, VkInfo info)
    {
        WWWForm form = new WWWForm();
        form.AddField ("access_token", info.access_token);
        form.AddField ("user_id", info.user_id);
        form.AddField ("ref", Referer);
        WWW www = new WWW(serverAddress + "/authVK", form);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            var json = JSON.Parse(www.text);
            if (json["deviceId"] == null)
            {
                Debug.LogError("Error parsing deviceId: " + www.text);
            }
            else
            {
                SettingsManager.userAccessToken = (string)json["deviceId"];
                isReady = true;
            }
        }
        else Debug.LogError("Error getting deviceId: " + www.error);
        // A failed auth goes on without the social account, so the start does not wait forever.
        LoadingPopup.Hide();
        ExEvent.SocialEvents.SocialFinishedAuth.Call();
    }
	
	private IEnumerator PostToWall()
    {
        string url = GetVKWallUploadUrl();
        WWWForm form = new WWWForm();
        form.AddField ("url", url);
        form.AddBinaryData("photo", _screenShotTexture.EncodeToPNG());
        WWW www = new WWW(VK_HTTPS_SECURE_REDIRECT, form);
        
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            var json = JSON.Parse(www.text);

            PostVKWall((string)json["photo"], (string)json["server"], (string)json["hash"], "Сможешь лучше? Попробуй!", GameBoard.PlayerId);
        }
        _screenShotTexture = null;
    }

    private void LateUpdate()
    {
	    if (captureScreenshot && Time.time - lastCaptureTime > 2)
	    {
		    Debug.Log("capture");
		    lastScore = nextCaptureScore;
		    ScoreText.text = lastScore.ToString();
		    ScoreShareCamera.orthographicSize = BattleCamera.orthographicSize;
		    ScoreShareCamera.enabled = true;
            ScoreShareCamera.Render();
            ScoreShareCamera.enabled = false;
            RenderTexture.active = _renderTexture;
            if (_screenShotTexture != null) Destroy(_screenShotTexture);
            _screenShotTexture = new Texture2D(Width, Height, TextureFormat.RGB24, false);
            _screenShotTexture.ReadPixels(new Rect(0, 0, Width, Height), 0, 0);
            _screenShotTexture.Apply();
            RenderTexture.active = null;
		    lastCaptureTime = Time.time;
		    captureScreenshot = false;
	    }
    }

    public static void NewRecord(int score)
    {
        if (score < 5000) return;
	    if (!isSocial || bestScoreEverPostedInSession > score) return;

	    nextCaptureScore = score;
	    captureScreenshot = true;
    }

    public static void Finish()
    {
	    if (!isSocial || lastScore == 0) return;

	    if (lastScore > 0 && _screenShotTexture != null && bestScoreEverPostedInSession < lastScore)
	    {
		    bestScoreEverPostedInSession = lastScore;
		    lastScore = 0;
		    instance.StartCoroutine(instance.PostToWall());
	    }
    }
}
