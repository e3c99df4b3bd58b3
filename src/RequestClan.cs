/// <summary>
/// Outgoing packet with header bytes 5 and 1, followed by the clan id.
/// </summary>
public class RequestClan : INetOutPacket
{
    private int clanId;

    public RequestClan(int clanId)
    {
        this.clanId = clanId;
    }


    public void Write(NetOutputStream stream)
    {
        stream.WriteC(5);
        stream.WriteC(1);
        stream.WriteD(clanId);
    }
    
}
