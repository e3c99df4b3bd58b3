namespace UI.Windows.Popups
{
    /// <summary>
    /// Close (0) is what a popup closed without a choice reports.
    /// </summary>
    public enum CommonPopupResult
    {
        Close = 0,
        Cancel = 1,
        Ok = 2
    }

    /// <summary>
    /// Role of a common popup button; the name is the label when no text is given.
    /// </summary>
    public enum ButtonType
    {
        OK,
        Cancel
    }

    /// <summary>
    /// None (0) is what a popup closed without a choice reports.
    /// </summary>
    public enum PlayerRequestPopupResult
    {
        None = 0,
        Accept = 1,
        Decline = 2,
        Timeout = 3
    }

    public enum AccountMergePopupResult
    {
        Cancel = 0,
        AcceptLocal = 1,
        AcceptRemote = 2
    }

    /// <summary>
    /// Tag is the text typed in the popup's input field.
    /// </summary>
    public class FriendRequestPopupResult
    {
        public CommonPopupResult Result;
        public string Tag;
    }
}
