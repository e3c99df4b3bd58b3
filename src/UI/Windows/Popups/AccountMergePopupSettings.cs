/*
 * Button labels for the account merge popup, and whether the local choice shows.
 */
namespace UI.Windows.Popups
{
    public class AccountMergePopupSettings
    {
        public bool AcceptLocalEnabled;
        public string AcceptLocal;
        public string AcceptRemote;
    }
}
