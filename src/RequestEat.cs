/// <summary>
/// Writes bytes 2 and 10, then blobId, then the constructor's second argument objId.
/// </summary>
public class RequestEat : INetOutPacket
{
	private int id;
	private int blobId;

	public RequestEat(int blobId, int objId)
	{
		this.id = objId;
		this.blobId = blobId;
	}

	public void Write(NetOutputStream stream)
	{
		stream.WriteC(2);
		stream.WriteC(10);
		stream.WriteD(blobId);
		stream.WriteD(id);
	}
}
