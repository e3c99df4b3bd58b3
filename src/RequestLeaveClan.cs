/// <summary>
/// Outgoing packet with no payload that writes the fixed codes 5 then 11.
/// </summary>
public class RequestLeaveClan : INetOutPacket
{
    public RequestLeaveClan()
    {
    }

    public void Write(NetOutputStream stream)
    {
        stream.WriteC(5);
        stream.WriteC(11);
    }
}
