/// <summary>
/// Writes 5 and 3 with WriteC, then the id of the player to remove with WriteD.
/// </summary>
public class RequestRemoveClanMember : INetOutPacket
{
    private int playerId;

    public RequestRemoveClanMember(int playerId)
    {
        this.playerId = playerId;
    }

    public void Write(NetOutputStream stream)
    {
        stream.WriteC(5);
        stream.WriteC(3);
        stream.WriteD(playerId);
    }
}
