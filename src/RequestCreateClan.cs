/// <summary>
/// Outgoing packet that asks to create a clan, written as the codes 5 and 7 followed by the name,
/// tag and description as UTF-8 strings, in that order.
/// </summary>
public class RequestCreateClan : INetOutPacket
{
	private string name;

	private string tag;

	private string desc;

	public RequestCreateClan(string name, string tag, string desc)
	{
		this.name = name;
		this.tag = tag;
		this.desc = desc;
	}

	public void Write(NetOutputStream stream)
	{
		stream.WriteC(5);
		stream.WriteC(7);
		stream.WriteUTF8(name);
		stream.WriteUTF8(tag);
		stream.WriteUTF8(desc);
	}
}
