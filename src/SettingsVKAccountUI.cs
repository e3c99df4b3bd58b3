/*
 * Settings row for the VK account, backed by the VK controller of AccountManager. Linking shows a
 * progress panel, initialises VK, authenticates, and then passes the VK user id, token and name to
 * AccountLinker. A failed step returns to the main panel, and a cancelled link also signs out of
 * VK. Unlinking runs AccountUnlinker and returns to the main panel when its callback fires.
 */
using MiriZa.SDK.Localization;
using UnityEngine;

public class SettingsVKAccountUI : BaseSettingsAccountUI
{
	protected override bool IsPlatformEnabled()
	{
		return AccountManager.Instance.VKController.IsPlatformEnabled();
	}

	protected override IAccountController GetAccountController()
	{
		return AccountManager.Instance.VKController;
	}

	protected override void OnLinkButtonClick()
	{
		SettingsAccountUI.ActivateProccessPanel(Legacy_TranslationManager.GetTranslation("@VK_Proccess_Link"));
		AccountManager.Instance.VKController.InitVK(delegate
		{
			if (AccountManager.Instance.VKController.IsInit)
			{
				AccountManager.Instance.VKController.AuthenticateVK(delegate
				{
					if (AccountManager.Instance.VKController.IsVKUserAuthenticated())
					{
						AccountLinker accountLinker = new AccountLinker();
						accountLinker.LinkerSuccessCallback += delegate
						{
							SettingsAccountUI.ActivateMainPanel();
						};
						accountLinker.LinkerCanceledCallback += delegate
						{
							// Signing out keeps the VK login from outlasting a link that did not
							// complete.
							GetAccountController().SignOut();
							SettingsAccountUI.ActivateMainPanel();
						};
						accountLinker.ProccessAccountLink(RequestLinkAccount.SocialType.SOCIAL_VK, AccountManager.Instance.VKController.GetUserId(), AccountManager.Instance.VKController.GetAccessToken(), AccountManager.Instance.VKController.GetUserName());
					}
					else
					{
						SettingsAccountUI.ActivateMainPanel();
					}
				});
			}
			else
			{
				SettingsAccountUI.ActivateMainPanel();
			}
		});
	}

	protected override void OnUnlinkButtonClick()
	{
		SettingsAccountUI.ActivateProccessPanel(Legacy_TranslationManager.GetTranslation("@VK_Proccess_Unlink"));
		AccountUnlinker accountUnlinker = new AccountUnlinker();
		accountUnlinker.LinkerCallback += delegate
		{
			SettingsAccountUI.ActivateMainPanel();
		};
		accountUnlinker.ProccessAccountUnlink(RequestLinkAccount.SocialType.SOCIAL_VK);
	}
}
