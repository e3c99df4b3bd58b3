/// <summary>
/// Packet with no body; when processed, if the account has a clan, it clears the clan locally and
/// raises LeaveClan.
/// </summary>
public class DismissedFromClan : Packet
{
    public override void ReadImpl()
    {
    }

    public override void Process()
    {
        if (GameBoard.accInfo.haveClan)
        {
            GameBoard.accInfo.ResetClan();
            MyClanInfo.DropClan();
            ExEvent.PacketsEvents.LeaveClan.Call();
        }
    }
}
