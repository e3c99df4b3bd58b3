/// <summary>
/// Writes 6 and 1 with WriteC, then the requesting clan's id with WriteD and the ratings type as a
/// single byte.
/// </summary>
public class RequestClanRatings : INetOutPacket
{
    private int myClanId;
    private ClanRatingsType type;

    public RequestClanRatings(ClanRatingsType type, int myClanId)
    {
        this.myClanId = myClanId;
        this.type = type;
    }
    public void Write(NetOutputStream stream)
    {
        stream.WriteC(6);
        stream.WriteC(1);
        stream.WriteD(myClanId);
        stream.WriteC((byte)type);
    }
}
