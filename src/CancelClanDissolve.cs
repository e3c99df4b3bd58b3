/// <summary>
/// Writes an outgoing packet of two fixed command bytes with no further payload.
/// </summary>
public class CancelClanDissolve : INetOutPacket
{
    private int playerId;
    public void Write(NetOutputStream stream)
    {
        stream.WriteC(0x05);
        stream.WriteC(0x06);
    }
}
