
/// <summary>
/// Outgoing packet that writes two fixed header bytes, then the friend id as an int, the tag as
/// UTF-8 and fromChat as a 0 or 1 byte.
/// </summary>
public class RequestAddFriend : INetOutPacket
{
    private int friendId;
    private string tag;
    private bool fromChat;

    public RequestAddFriend(int friendId, string tag, bool fromChat)
    {
        this.friendId = friendId;
        this.tag = tag;
        this.fromChat = fromChat;
    }
    
    public void Write(NetOutputStream stream)
    {
        stream.WriteC(4);
        stream.WriteC(1);
        stream.WriteD(friendId);
        stream.WriteUTF8(tag);
        stream.WriteC((byte) (fromChat ? 1 : 0));
    }
}
