/*
 * Google Play version of the account settings panel. Linking shows a progress panel and
 * authenticates with Google Play; if that works, it passes the user id, access token and name to
 * AccountLinker. On success the panel returns to the main view, and on cancel it signs out first.
 * Unlinking runs only when CheckRemoveLastAccount allows it, and the panel returns to the main
 * view once AccountUnlinker reports, whatever the outcome.
 */
using UnityEngine;

public class SettingsGooglePlayAccountUI : BaseSettingsAccountUI
{
	protected override bool IsPlatformEnabled()
	{
		return AccountManager.Instance.GooglePlayController.IsPlatformEnabled();
	}

	protected override IAccountController GetAccountController()
	{
		return AccountManager.Instance.GooglePlayController;
	}

	protected override void OnLinkButtonClick()
	{
		SettingsAccountUI.ActivateProccessPanel(Legacy_TranslationManager.GetTranslation("@GooglePlay_Proccess_Link"));
		GooglePlayAccountController controller = AccountManager.Instance.GooglePlayController;
		controller.Authenticate(delegate(bool success)
		{
			// The branch depends on IsAuthenticated, not on the success flag, which is only
			// logged.
			if (controller.IsAuthenticated())
			{
				Debug.Log("googlePlayController > IsAuthenticated=true, success=" + success + ", id=" + controller.GetUserId() + ", name=" + controller.GetUserName());
				AccountLinker accountLinker = new AccountLinker();
				accountLinker.LinkerSuccessCallback += delegate
				{
					SettingsAccountUI.ActivateMainPanel();
				};
				accountLinker.LinkerCanceledCallback += delegate
				{
					// Signing out on cancel undoes the authentication made above, so the panel
					// does not stay signed in to an account that was not linked.
					GetAccountController().SignOut();
					SettingsAccountUI.ActivateMainPanel();
				};
				accountLinker.ProccessAccountLink(RequestLinkAccount.SocialType.SOCIAL_GOOGLE_PLAY, controller.GetUserId(), controller.GetAccessToken(), controller.GetUserName());
			}
			else
			{
				Debug.Log("googlePlayController > IsAuthenticated=false, success=" + success);
				// No link request is made; the panel simply returns to the main view.
				SettingsAccountUI.ActivateMainPanel();
			}
		});
	}

	protected override void OnUnlinkButtonClick()
	{
		if (SettingsAccountUIHelper.CheckRemoveLastAccount())
		{
			SettingsAccountUI.ActivateProccessPanel(Legacy_TranslationManager.GetTranslation("@GooglePlay_Proccess_Unlink"));
			AccountUnlinker accountUnlinker = new AccountUnlinker();
			accountUnlinker.LinkerCallback += delegate
			{
				SettingsAccountUI.ActivateMainPanel();
			};
			accountUnlinker.ProccessAccountUnlink(RequestLinkAccount.SocialType.SOCIAL_GOOGLE_PLAY);
		}
	}
}
