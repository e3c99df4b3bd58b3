/// <summary>
/// Outbound packet: Write is called twice per send (once to size the frame, once to fill it) and must
/// write the same bytes both times, starting with its group and id bytes.
/// </summary>
public interface INetOutPacket
{
    void Write(NetOutputStream stream);
}
