
/// <summary>
/// Outgoing messages. RequestPlay and RequestRemoveFriend each write two header values with WriteC,
/// then their fields to a NetOutputStream in a fixed order the receiver must match. ChatMessageOut
/// is a plain serializable object whose action defaults to "message".
/// </summary>
public class RequestPlay : INetOutPacket
{
    private string name;

    private int skin;

    private int mat;

    private UnityEngine.Color32 color;

    public RequestPlay(string name, int skin, int mat, UnityEngine.Color32 color)
    {
        this.name = name;
        this.skin = skin;
        this.mat = mat;
        this.color = color;
    }

    public void Write(NetOutputStream stream)
    {
        stream.WriteC(2);
        stream.WriteC(7);
        stream.WriteUTF8(name);
        stream.WriteD(skin);
        stream.WriteD(mat);
        stream.WriteColor(color);
    }
}

public class RequestRemoveFriend : INetOutPacket
{
    int friendId;

    public RequestRemoveFriend(int fid)
    {
        friendId = fid;
    }

    public void Write(NetOutputStream stream)
    {
        stream.WriteC(4);
        stream.WriteC(6);
        stream.WriteD(friendId);
    }
}

[System.Serializable]
public class ChatMessageOut
{
    public string message;
    public string name;
    public string action = "message";

    public ChatMessageOut(string nick, string message)
    {
        name = nick;
        this.message = message;
    }
}
