/// <summary>
/// Serializable friend request made of a fixed action tag, the target player's id and the sender's
/// name.
/// </summary>
[System.Serializable]
public class FriendRequestOut
{
    public const string ACTION = "requestFriend";

    public string action = ACTION;
    public int targetId;
    public string name;

    public FriendRequestOut(int id, string myName){
        targetId = id;
        name = myName;
    }
}
