/*
 * Contract pairing friend request settings with friend request results.
 */
using UI.Core;

namespace UI.Windows.Popups
{
    public class CFriendRequest : WindowContract<
        CFriendRequest, 
        FriendRequestPopupSettings,
        FriendRequestPopupResult>
    { }
}
