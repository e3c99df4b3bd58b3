/*
 * Lazily created singleton for Game Center account state: its getters return the private name and
 * id fields, SignOut has no effect, and IsAuthenticated always reports false.
 */
using UnityEngine;

public class GameCenterAppleAccountNative
{
    private bool appleGameCenterAuthInit = false;
    private string userName;
    private string userId;

    private static GameCenterAppleAccountNative instance = null;

    public static GameCenterAppleAccountNative Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameCenterAppleAccountNative();
            }
            return instance;
        }
    }

    public void SignOut()
    {
    }

    public string GetUserName()
    {
        return userName;
    }

    public string GetUserId()
    {
        return userId;
    }

    public bool IsAuthenticated()
    {
        return false;
    }
}
