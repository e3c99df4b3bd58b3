/*
 * Guards against removing the only linked account: with one or no active link it returns false and
 * shows a warning popup. The popup opens asynchronously, after the method has returned.
 */
using DG.Tweening;
using UI.Windows.Popups;

public class SettingsAccountUIHelper
{
    public static bool CheckRemoveLastAccount()
    {
        if (AccountManager.Instance.GetActiveLinkTotal() <= 1)
        {
            ShowWarning();
            return false;
        }

        return true;
    }

    private static async void ShowWarning()
    {
        var popup = await App.UI.ResolveWindow<CCommonPopup>();
        popup.Open(CommonPopupSettings.Ok(MiriZa.SDK.Localization.TranslationManager.GetTranslation("popup.deletelastaccount")));
    }
}
