/*
 * Contract pairing common popup settings with common popup results.
 */
using UI.Core;

namespace UI.Windows.Popups
{
    public class CCommonPopup : WindowContract<
        CCommonPopup, 
        CommonPopupSettings,
        CommonPopupResult>
    { }
}
