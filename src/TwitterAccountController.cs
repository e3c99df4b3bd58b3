/*
 * Tracks the Twitter link for the game account through a lazily created singleton. A user record
 * can come from saved account data or from a native login, but only a login also sets a session.
 * IsLinked can therefore be true while IsTwitterUserAuthenticated is false.
 */
using System;
using Network.Models;
using UnityEngine;
using VoxelBusters.NativePlugins;

public class TwitterAccountController : IAccountController
{
	private static TwitterAccountController instance = null;

	private UserInfo _userInfo = null;
	private Action _authCallback;
	private TwitterSession _session;

	public class UserInfo
	{
		public string userName;
		public string userId;
	}

	public static TwitterAccountController Instance
	{
		get
		{
			if (instance == null) instance = new TwitterAccountController();
			return instance;
		}
	}

	#region TWITTER
	public void InitTwitter()
	{
		return;
	}

	public bool IsLinked()
	{
		return _userInfo != null;
	}
	
	public void LoadLastSession(GameAccountInfo data)
	{
		if (data.isTwitter)
		{
			_userInfo = new UserInfo() { userName = data.twUserName, userId = data.twUserId };
		}
		else
		{
			_userInfo = null;
		}
	}

	public void AuthenticateTwitter(Action callback)
	{
		_authCallback = callback;
		NPBinding.Twitter.Login(LogInCallback);
	}

	/// <summary>
	/// A null error means success; in both cases the stored callback runs once and is then cleared.
	/// </summary>
	private void LogInCallback(TwitterSession session, string error)
	{
		if (error == null)
		{
			_session = session;
			_userInfo = new UserInfo() { userName = session.UserName, userId = session.UserID };
		}
		else
		{
			_session = null;
			_userInfo = null;
			Debug.Log("Error : " + error);
		}

		if (_authCallback != null) _authCallback();
		_authCallback = null;
	}

	public void SignOut()
	{
		SignOut(null);
	}

	/// <summary>
	/// Clears only the user record; the session stays, but IsTwitterUserAuthenticated becomes false
	/// because it needs both.
	/// </summary>
	public void SignOut(Action callback)
	{
		_userInfo = null;
		if (callback != null) callback();
	}

	public string GetUserName()
	{
		return _userInfo == null ? string.Empty : _userInfo.userName;
	}

	public string GetUserId()
	{
		return _userInfo == null ? string.Empty : _userInfo.userId;
	}

	public bool IsTwitterUserAuthenticated()
	{
		return _session != null && _userInfo != null;
	}

	/// <summary>
	/// Needs a session from a successful login, so check IsTwitterUserAuthenticated first.
	/// </summary>
	public string GetAccessToken()
	{
		return _session.AuthToken;
	}

	public string GetAccessTokenSecret()
	{
		return _session.AuthTokenSecret;
	}
	#endregion
	#region DEFAULT
	public bool IsPlatformEnabled()
	{
		return true;
	}
  	#endregion
}
