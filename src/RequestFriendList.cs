
/// <summary>
/// Outgoing packet made of only two fixed header bytes.
/// </summary>
public class RequestFriendList : INetOutPacket
{
    private int friendId;
    private string tag;
    
    public void Write(NetOutputStream stream)
    {
        stream.WriteC(4);
        stream.WriteC(7);
    }
}
