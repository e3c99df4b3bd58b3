/*
 * Contract pairing player request popup settings with its result type.
 */
using UI.Core;

namespace UI.Windows.Popups
{
    public class CPlayerRequestPopup : WindowContract<
        CPlayerRequestPopup, 
        PlayerRequestPopupSettings,
        PlayerRequestPopupResult>
    { }
}
