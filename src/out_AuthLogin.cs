
public class out_AuthLogin : INetOutPacket
{
    private readonly int playerId;
    private readonly int roomId;
    private readonly int roomType;

    public out_AuthLogin(int playerId, int roomId, RoomType typ)
    {
        this.playerId = playerId;
        this.roomId = roomId;
        roomType = (int) typ;
    }

    public void Write(NetOutputStream stream)
    {
        // The first field after the identifying bytes is the playerId passed in, which KeyPacket
        // supplies from the int it reads.
        stream.WriteC(0);
        stream.WriteC(1);
        stream.WriteD(playerId);
        stream.WriteD(19);
        stream.WriteASCII(SettingsManager.currentAccessToken);
        stream.WriteD(roomId);
        stream.WriteD(roomType);
        stream.WriteD(SocialWebManager.Referer);
    }
}
