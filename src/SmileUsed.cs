/// <summary>
/// Reads the smile id and then the count left, each with ReadD, and hands the packet to the account
/// info to refresh.
/// </summary>
public class SmileUsed : Packet
{
    public int smileId;
    public int smileLeft;
    
    public override void ReadImpl() {
        smileId = ReadD();
        smileLeft = ReadD();
    }

    public override void Process()
    {
        GameBoard.accInfo.RefreshWithPacket(this);
    }
}
