/// <summary>
/// Reads one int and skips three more, then replies with an auth login carrying that int and the
/// desired room settings.
/// </summary>
public class KeyPacket : Packet
{
    public int randomInt;

    public override void ReadImpl()
    {
        randomInt = ReadD();
        
        ReadD();
        ReadD();
        ReadD();
    }

    public override void Process()
    {
        NetworkManager.Instance.SendPacket(new out_AuthLogin(randomInt, SettingsManager.desiredRoom, SettingsManager.desiredRoomType));
    }
}
