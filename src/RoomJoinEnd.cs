/// <summary>
/// Packet marking the end of a room join; it reads no data.
/// </summary>
public class RoomJoinEnd : Packet
{
	public override void ReadImpl()
	{
	}
}
