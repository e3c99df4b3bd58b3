namespace UI.Windows.Popups
{
    /// <summary>
    /// Player shown in the friend-request popup entry.
    /// </summary>
    public class FriendRequestPopupSettings
    {
        public string ClanTag;
        public int PlayerLevel;
        public string PlayerName;
    }
}
