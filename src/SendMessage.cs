
/// <summary>
/// Incoming packet that reads one UTF-8 string and shows it as the info message.
/// </summary>
public class SendMessage : Packet
{
    private string msg;
    
    public override void ReadImpl()
    {
        msg = ReadUTF8();
    }

    public override void Process()
    {
        InfoMessage.Instance.SetText(msg);
    }
}
