namespace UI.Windows.Popups
{
    /// <summary>
    /// Data for the player-request popup: message text plus the player shown in the entry.
    /// </summary>
    public class PlayerRequestPopupSettings
    {
        public string Text;
        public string ClanTag;
        public int PlayerLevel;
        public string PlayerName;
    }
}
