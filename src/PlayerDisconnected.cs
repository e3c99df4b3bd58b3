/// <summary>
/// Incoming packet whose only payload is the id of the player who disconnected, read with ReadD.
/// </summary>
public class PlayerDisconnected : Packet
{
	public int id;

	public override void ReadImpl()
	{
		id = ReadD();
	}
}
