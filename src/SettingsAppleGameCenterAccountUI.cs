/*
 * Settings row for linking and unlinking the Apple Game Center account. Linking shows a progress
 * panel and authenticates through the controller. On success it sends the user id, access token
 * and name to an AccountLinker, and a cancelled link signs the player out again. Every outcome
 * returns to the main settings panel; unlinking goes straight to an AccountUnlinker with the Game
 * Center social type.
 */
using MiriZa.SDK.Core;

public class SettingsAppleGameCenterAccountUI : BaseSettingsAccountUI
{
    protected override bool IsPlatformEnabled()
    {
        return AccountManager.Instance.AppleGameController.IsPlatformEnabled();
    }

    protected override IAccountController GetAccountController()
    {
        return AccountManager.Instance.AppleGameController;
    }

    protected override void OnLinkButtonClick()
    {
        SettingsAccountUI.ActivateProccessPanel(Legacy_TranslationManager.GetTranslation("@AppleGameCenter_Proccess_Link"));

        AppleGameCenterAccountController controller = AccountManager.Instance.AppleGameController;
        controller.Authenticate(true, delegate (bool success)
        {
            // A failed authentication only returns to the main panel without sending anything.
            if (success)
            {
                AccountLinker accountLinker = new AccountLinker();
                accountLinker.LinkerSuccessCallback += SettingsAccountUI.ActivateMainPanel;
                accountLinker.LinkerCanceledCallback += delegate
                {
                    // Signing out on cancel undoes the authentication made just before.
                    GetAccountController().SignOut();
                    SettingsAccountUI.ActivateMainPanel();
                };

                // The access token is sent unchanged as the proof for the link.
                var proof = controller.GetAccessToken();

                accountLinker.ProccessAccountLink(
                    RequestLinkAccount.SocialType.SOCIAL_APPLE_GAME_CENTER, controller.GetUserId(), proof,
                    controller.GetUserName());
            }
            else
            {
                SettingsAccountUI.ActivateMainPanel();
            }
        });
    }

    protected override void OnUnlinkButtonClick()
    {
        SettingsAccountUI.ActivateProccessPanel(Legacy_TranslationManager.GetTranslation("@AppleGameCenter_Proccess_Unlink"));

        AccountUnlinker accountUnlinker = new AccountUnlinker();
        accountUnlinker.LinkerCallback += delegate
        {
            SettingsAccountUI.ActivateMainPanel();
        };
        accountUnlinker.ProccessAccountUnlink(RequestLinkAccount.SocialType.SOCIAL_APPLE_GAME_CENTER);
    }
}
