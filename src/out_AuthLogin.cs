
public class out_AuthLogin : INetOutPacket
{
    private readonly int key;
    private readonly int roomId;
    private readonly int roomType;

    public out_AuthLogin(int key, int roomId, RoomType type)
    {
        this.key = key;
        this.roomId = roomId;
        roomType = (int) type;
    }

    public void Write(NetOutputStream stream)
    {
        // The first field after the identifying bytes is the key passed in, which KeyPacket
        // supplies from the int it reads.
        stream.WriteC(0);
        stream.WriteC(1);
        stream.WriteD(key);
        stream.WriteD(19);
        stream.WriteASCII(SettingsManager.currentAccessToken);
        stream.WriteD(roomId);
        stream.WriteD(roomType);
        stream.WriteD(SocialWebManager.Referer);
    }
}
