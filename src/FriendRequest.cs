public partial class FriendRequest : Packet
{
	public int requestId;

	public string name;

	public int level;

	public override void ReadImpl()
	{
		// Reads fields in wire order (id, UTF-8 name, level), so reordering breaks decoding.
		requestId = ReadD();
		name = ReadUTF8();
		level = ReadD();
	}

	public override void Process()
	{
	}
}
