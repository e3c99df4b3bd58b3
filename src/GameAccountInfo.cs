/// <summary>
/// Parses a packet that lists the player's linked social accounts. It reads a count with ReadC,
/// then for each account a type, an ASCII id and a UTF-8 name, and stores them in that network's
/// field pair. An isX property reports a network as linked when its id is non-empty; the name is
/// not checked. A count of zero still marks the info valid with no accounts. An unknown type logs
/// an error and stops, because there is no way here to skip its fields. In that case isValid stays
/// false, the rest of the packet is left unread, and fields read before it keep their values.
/// </summary>
public class GameAccountInfo : Packet
{
    // vk
    public string vkUserFullName;
    public string vkUserId;

    //fb
    public string fbUserFullName;
    public string fbUserId;

    //google
    public string googleUserName;
    public string googleUserId;

    //apple
    public string appleUserDisplayName;
    public string appleUserId;

    //twitter
    public string twUserName;
    public string twUserId;

    private bool valid = false;
    public bool isValid { get { return valid; } }

    public bool isVK
    {
        get { return !string.IsNullOrEmpty(vkUserId); }
    }
    public bool isFB
    {
        get { return !string.IsNullOrEmpty(fbUserId); }
    }
    public bool isGoogle
    {
        get { return !string.IsNullOrEmpty(googleUserId); }
    }
    public bool isApple
    {
        get { return !string.IsNullOrEmpty(appleUserId); }
    }
    public bool isTwitter
    {
        get {
            return !string.IsNullOrEmpty(twUserId);
        }
    }
    public override void ReadImpl()
    {
        var accountCount = ReadC();

        for (var i = 0; i < accountCount; i++)
        {
            var socialType = (RequestLinkAccount.SocialType) ReadC();
            switch (socialType)
            {
                case RequestLinkAccount.SocialType.SOCIAL_VK:
                    vkUserId = ReadASCII();
                    vkUserFullName = ReadUTF8();
                    break;
                case RequestLinkAccount.SocialType.SOCIAL_FB:
                    fbUserId = ReadASCII();
                    fbUserFullName = ReadUTF8();
                    break;
                case RequestLinkAccount.SocialType.SOCIAL_GOOGLE_PLAY:
                    googleUserId = ReadASCII();
                    googleUserName = ReadUTF8();
                    break;
                case RequestLinkAccount.SocialType.SOCIAL_APPLE_GAME_CENTER:
                    appleUserId = ReadASCII();
                    appleUserDisplayName = ReadUTF8();
                    break;
                case RequestLinkAccount.SocialType.SOCIAL_TW:
                    twUserId = ReadASCII();
                    twUserName = ReadUTF8();
                    break;
                default:
                    UnityEngine.Debug.LogError("Unknown account type: " + socialType);
                    return;
            }
        }

        valid = true;
    }
}
