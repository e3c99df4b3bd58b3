/// <summary>
/// Incoming packet with no fields; reading it calls NetworkManager.Pong, and Process does nothing.
/// </summary>
internal class in_Pong : Packet
{
    public in_Pong()
    {
    }

    public override void ReadImpl()
    {
        NetworkManager.Instance.Pong();
    }

    public override void Process()
    {
    }
}
