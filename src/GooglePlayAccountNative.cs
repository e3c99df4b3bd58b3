/*
 * Lazily created singleton for Google Play Games sign-in on Android. Authenticate first asks
 * Google Play services, through Java interop, whether it is available. If it is, the method
 * activates the Play Games platform and signs in through Unity's Social API. On success the user
 * name and id are cached for the getters, while IsAuthenticated reads the live Social state.
 * Sign-in attempts and sign-out both raise OnGooglePlayGamesAuthenticateStatusChange, whatever the
 * result.
 */
using System;
using GooglePlayGames;
using UnityEngine;

public class GooglePlayAccountNative
{
    #region Types

    public Action OnGooglePlayGamesAuthenticateStatusChange = () => { };

    #endregion


    #region Properties

    private static GooglePlayAccountNative instance = null;
    private string playGamesUserName;
    private string playGamesUserId;

    public static GooglePlayAccountNative Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GooglePlayAccountNative();
            }

            return instance;
        }
    }

    #endregion


    #region Main_Methods

    public void Authenticate(Action<bool> callback)
    {
        // When services are missing, the callback gets false and no status event is raised.
        if (!IsPlayServicesAvailable())
        {
            callback.Invoke(false);
        }
        else
        {
            // Activation makes Social.localUser go to Play Games, so it has to come before
            // Authenticate.
            PlayGamesPlatform.Activate();
            Social.localUser.Authenticate((success) =>
            {
                OnGooglePlayGamesConnected(success);
                callback.Invoke(success);
            });
        }
    }

    private bool IsPlayServicesAvailable()
    {
        // Starts at -1, so an exception in the interop calls counts as unavailable.
        int status = -1;
        try
        {
            var OptionalAPIClass = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
            var OptionalAPIInstance = OptionalAPIClass.CallStatic<AndroidJavaObject>("getInstance");

            var UnityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var UnityPlayerActivityInstance = UnityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

            status = OptionalAPIInstance.Call<int>("isGooglePlayServicesAvailable", UnityPlayerActivityInstance);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            
        }
        if(status != 0)
            Debug.LogException(new Exception($"GooglePlayGames check failed with value == {status}"));
        // Only 0, Google's success code for this check, counts as available.
        return status == 0;
    }

    private void OnGooglePlayGamesConnected(bool success)
    {
        if (success && Social.localUser.authenticated)
        {
            Debug.Log("GooglePlayGames Connected!");
            // Cached only on success; a failed attempt keeps whatever values were stored before.
            playGamesUserName = Social.localUser.userName;
            playGamesUserId = Social.localUser.id;
        }
        else
        {
            Debug.Log("GooglePlayGames Connection failed");
        }

        OnGooglePlayGamesAuthenticateStatusChange();
    }

    public void SignOut()
    {
        // The cached name and id are not cleared here.
        PlayGamesPlatform.Instance.SignOut();
        OnGooglePlayGamesAuthenticateStatusChange();
    }

    public string GetUserName()
    {
        return playGamesUserName;
    }

    public string GetUserId()
    {
        return playGamesUserId;
    }

    public bool IsAuthenticated()
    {
        return Social.localUser.authenticated;
    }

    public string GetAccessToken()
    {
        return null;
    }

    #endregion
}
