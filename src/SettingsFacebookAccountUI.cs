/*
 * Facebook row of the account settings. Linking shows a progress panel, initializes and
 * authenticates Facebook, then hands the user id, access token and name to an AccountLinker.
 * Unlinking passes the Facebook type to an AccountUnlinker, and each path ends back on the main
 * settings panel.
 */
using MiriZa.SDK.Core;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SettingsFacebookAccountUI : BaseSettingsAccountUI
{
    protected override bool IsPlatformEnabled()
    {
        return AccountManager.Instance.FacebookController.IsPlatformEnabled();
    }
    
    protected override IAccountController GetAccountController()
    {
        return AccountManager.Instance.FacebookController;
    }
    
    protected override void OnLinkButtonClick()
    {
        SettingsAccountUI.ActivateProccessPanel(Legacy_TranslationManager.GetTranslation("@FB_Proccess_Link"));
        
        var controller = AccountManager.Instance.FacebookController;

        controller.InitFacebook(() =>
        {
            controller.AuthenticateFacebook(() =>
            {
                // A failed or declined Facebook login returns straight to the main panel without
                // creating a linker.
                if (controller.IsFacebookUserAuthenticated())
                {
                    var accountLinker = new AccountLinker();
                    // Callbacks are attached before ProccessAccountLink, so an immediate result is
                    // still handled.
                    accountLinker.LinkerSuccessCallback += delegate
                    {
                        SettingsAccountUI.ActivateMainPanel();
                    };
                    accountLinker.LinkerCanceledCallback += delegate
                    {
                        // A cancelled link signs the Facebook controller out, undoing the
                        // authentication above, before returning to the main panel.
                        GetAccountController().SignOut();
                        SettingsAccountUI.ActivateMainPanel();
                    };
                    
                    accountLinker.ProccessAccountLink(RequestLinkAccount.SocialType.SOCIAL_FB, 
                        controller.GetUserId(), 
                        controller.GetAccessToken(), 
                        controller.GetUserName());
                }
                else
                {
                    SettingsAccountUI.ActivateMainPanel();
                }
            });
        });
    }
    
    protected override void OnUnlinkButtonClick()
    {
        SettingsAccountUI.ActivateProccessPanel(Legacy_TranslationManager.GetTranslation("@FB_Proccess_Unlink"));

        var accountUnlinker = new AccountUnlinker();
        // This single callback restores the main panel; no separate success or failure path exists
        // here.
        accountUnlinker.LinkerCallback += () =>
        {
            SettingsAccountUI.ActivateMainPanel();
        };
        accountUnlinker.ProccessAccountUnlink(RequestLinkAccount.SocialType.SOCIAL_FB);
    }
}
