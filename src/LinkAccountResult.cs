
/// <summary>
/// Reads a link-account reply in a fixed order: an int cast to ResultType, an int level and an
/// ASCII access key. ResultType values run from 0 to 3, then 10.
/// </summary>
internal class LinkAccountResult : Packet
{
    public ResultType result;
    public int level;

    public string accountAccessKey;

    public override void ReadImpl()
    {
        result = (ResultType) ReadD();
        level = ReadD();
        accountAccessKey = ReadASCII();
    }

    public enum ResultType
    {
        RESULT_LINKED,
        RESULT_EXISTS,
        RESULT_SWAP,
        RESULT_NOT_EXISTS,
        RESULT_UNKNOWN_ERROR = 10
    }
}
