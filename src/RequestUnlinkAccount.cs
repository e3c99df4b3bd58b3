/// <summary>
/// Builds an unlink request only through MakeRequest, because the constructor is private. Write
/// sends two fixed bytes and then the social type cast to one byte.
/// </summary>
public class RequestUnlinkAccount : INetOutPacket
{
    private RequestLinkAccount.SocialType socialType;

    public static RequestUnlinkAccount MakeRequest(RequestLinkAccount.SocialType socialType)
    {
        return new RequestUnlinkAccount(socialType);
    }

    private RequestUnlinkAccount(RequestLinkAccount.SocialType socialType)
    {
        this.socialType = socialType;
    }

    public void Write(NetOutputStream stream)
    {
        stream.WriteC(4);
        stream.WriteC(9);
        stream.WriteC((byte)socialType);
    }
}
