/// <summary>
/// Sends a request with no fields, made only of two fixed bytes, both 5.
/// </summary>
public class RequestDissolveClan : INetOutPacket
{
    public void Write(NetOutputStream stream)
    {
        stream.WriteC(5);
        stream.WriteC(5);
    }
}
