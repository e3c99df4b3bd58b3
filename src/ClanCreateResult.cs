/// <summary>
/// Reads a clan-creation reply of a one-byte error code and two ints. When the code is 0 it stores
/// the clan id and permissions on the account info; otherwise it raises the clan-create error event
/// with the code.
/// </summary>
public class ClanCreateResult : Packet
{
    public const int ERROR_TAG_BUSY = 1;
    public const int ERROR_WRONG_TAG = 2;
    public const int ERROR_WRONG_NAME = 3;
    public const int ERROR_UNKNOWN = 10;

    public int error = 0;
    public int clanId = 0;
    public int clanPerms = 0;

    public override void ReadImpl()
    {
        error = ReadC();
        clanId = ReadD();
        clanPerms = ReadD();
    }

    public override void Process()
    {
        if (error == 0)
        {
            GameBoard.accInfo.clanId = clanId;
            GameBoard.accInfo.clanPerms = clanPerms;
        }
        else
        {
            ExEvent.PacketsEvents.ClanCreateError.Call(error);
        }
    }
}
