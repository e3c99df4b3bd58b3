/// <summary>
/// Outgoing packet that invites a user to a clan, written as the codes 5 and 9 followed by the user
/// id.
/// </summary>
public class RequestClanInvite : INetOutPacket
{
	private int userId;

	public RequestClanInvite(int userId)
	{
		this.userId = userId;
	}

	public void Write(NetOutputStream stream)
	{
		stream.WriteC(5);
		stream.WriteC(9);
		stream.WriteD(userId);
	}
}
