using MiriZa.SDK.Client;

/// <summary>
/// Incoming friend request. requestId identifies the request when answering it.
/// </summary>
public class FriendRequest : Packet
{
    public int userId;
    public int requestId;
    public string name;
    public int level;
}
