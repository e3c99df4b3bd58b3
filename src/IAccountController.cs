/// <summary>
/// One social sign-in (VK, Facebook, Google Play, Game Center, Twitter) as AccountManager and the
/// settings rows see it.
/// </summary>
public interface IAccountController
{
    bool IsPlatformEnabled();
    bool IsLinked();
    void LoadLastSession(GameAccountInfo data);
    string GetUserName();
    string GetUserId();
    string GetAccessToken();
    void SignOut();
}
