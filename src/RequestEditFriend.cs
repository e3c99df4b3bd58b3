/// <summary>
/// Outgoing packet that sets a friend's tag, written as the codes 4 and 5, then the friend id, then
/// the tag as UTF-8.
/// </summary>
public class RequestEditFriend : INetOutPacket
{
	private int friendId;

	private string tag;

	public RequestEditFriend(int friendId, string tag)
	{
		this.friendId = friendId;
		this.tag = tag;
	}

	public void Write(NetOutputStream stream)
	{
		stream.WriteC(4);
		stream.WriteC(5);
		stream.WriteD(friendId);
		stream.WriteUTF8(tag);
	}
}
