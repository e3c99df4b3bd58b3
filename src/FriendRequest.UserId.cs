
public partial class FriendRequest : Packet
{
    /// <summary>
    /// A plain int on this packet; it stays 0 until assigned.
    /// </summary>
    public int userId;
}
