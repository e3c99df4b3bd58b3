/// <summary>
/// Outgoing spectate request, written as two fixed command bytes with no payload.
/// </summary>
public class RequestSpectate : INetOutPacket
{
    public void Write(NetOutputStream stream)
    {
        stream.WriteC(0x02);
        stream.WriteC(0x10);
    }
}
