/*
 * Contract pairing account merge popup settings with its result type.
 */
using UI.Core;

namespace UI.Windows.Popups
{
    public class CAccountMergePopup : WindowContract<
        CAccountMergePopup, 
        AccountMergePopupSettings,
        AccountMergePopupResult>
    { }
}
