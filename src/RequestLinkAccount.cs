/// <summary>
/// Link-account request built only through MakeRequest, since the constructor is private. Write
/// sends WriteC 4 and 8, the action and social type as bytes, then userId in UTF-8, the access
/// token in ASCII and the full name in UTF-8. Both enums go out as their declaration position,
/// DRY_RUN to ADD as 0 to 4 and NONE to SOCIAL_TW as 0 to 5, so reordering them changes what is
/// sent.
/// </summary>
public class RequestLinkAccount : INetOutPacket
{
    private SocialType socialType;
    private ActionType action;
    private string userId;
    private string accessToken;
    private string userFullName;

    public static RequestLinkAccount MakeRequest(SocialType socialType, ActionType action, string userId,
        string accessToken, string userFullName)
    {
        var request = new RequestLinkAccount(action, socialType);
        request.userId = userId;
        request.accessToken = accessToken;
        request.userFullName = userFullName;
        return request;
    }

    private RequestLinkAccount(ActionType action, SocialType socialType)
    {
        this.socialType = socialType;
        this.action = action;
    }

    public void Write(NetOutputStream stream)
    {
        stream.WriteC(4);
        stream.WriteC(8);
        stream.WriteC((byte)action);
        stream.WriteC((byte)socialType);
        stream.WriteUTF8(userId);
        stream.WriteASCII(accessToken);
        stream.WriteUTF8(userFullName);
    }

    public enum ActionType
    {
        DRY_RUN,
        ACCEPT_LOCAL,
        ACCEPT_REMOTE,
        SWAP,
        ADD
    }

    public enum SocialType
    {
        NONE,
        SOCIAL_VK,
        SOCIAL_FB,
        SOCIAL_GOOGLE_PLAY,
        SOCIAL_APPLE_GAME_CENTER,
        SOCIAL_TW
    }
}
