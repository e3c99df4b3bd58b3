/*
 * Settings row for linking and unlinking a Twitter account. Linking initialises the Twitter client
 * and authenticates. If the user is authenticated afterwards, the token and secret are packed into
 * JSON as the proof for an AccountLinker, and a cancelled link signs the user out again. Unlinking
 * signs out first and only then asks an AccountUnlinker to remove the link. Each path ends on the
 * main settings panel.
 */
using MiriZa.SDK.Core;

public class SettingsTwitterAccountUI : BaseSettingsAccountUI
{
    protected override bool IsPlatformEnabled()
    {
        return AccountManager.Instance.TwitterController.IsPlatformEnabled();
    }

    protected override IAccountController GetAccountController()
    {
        return AccountManager.Instance.TwitterController;
    }

    protected override void OnLinkButtonClick()
    {
        SettingsAccountUI.ActivateProccessPanel(Legacy_TranslationManager.GetTranslation("@TW_Proccess_Link"));

        TwitterAccountController twitter = AccountManager.Instance.TwitterController;

        UnityEngine.Debug.Log("twitterController.InitTwitter: true, AuthenticateTwitter=" + twitter.IsTwitterUserAuthenticated());
        twitter.InitTwitter();
        twitter.AuthenticateTwitter(delegate {
            UnityEngine.Debug.Log("AuthenticateTwitter: " + twitter.IsTwitterUserAuthenticated());
            // Success is read from the controller's state after the callback, not from a callback
            // argument.
            if (twitter.IsTwitterUserAuthenticated())
            {
                UnityEngine.Debug.Log("AuthenticateTwitter done > id=" + twitter.GetUserId() + ", name=" + twitter.GetUserName());
                AccountLinker accountLinker = new AccountLinker();
                accountLinker.LinkerSuccessCallback += delegate {
                    SettingsAccountUI.ActivateMainPanel();
                };
                accountLinker.LinkerCanceledCallback += delegate {
                    GetAccountController().SignOut();
                    SettingsAccountUI.ActivateMainPanel();
                };

                var tokenInfo = new TwitterTokenInfo
                {
                    token = twitter.GetAccessToken(),
                    secret = twitter.GetAccessTokenSecret(),
                };

                // The proof is a JSON object with token and secret fields, taken from
                // TwitterTokenInfo.
                string proof = LitJson.JsonMapper.ToJson(tokenInfo);
                accountLinker.ProccessAccountLink(RequestLinkAccount.SocialType.SOCIAL_TW, twitter.GetUserId(), proof, twitter.GetUserName());
            }
            else
            {
                SettingsAccountUI.ActivateMainPanel();
            }
        });
    }

    protected override void OnUnlinkButtonClick()
    {
        SettingsAccountUI.ActivateProccessPanel(Legacy_TranslationManager.GetTranslation("@TW_Proccess_Unlink"));

        // The unlink request is sent from the sign-out callback, so it runs only after sign-out
        // completes.
        AccountManager.Instance.TwitterController.SignOut(delegate {
            AccountUnlinker accountUnlinker = new AccountUnlinker();
            accountUnlinker.LinkerCallback += delegate {
                SettingsAccountUI.ActivateMainPanel();
            };
            accountUnlinker.ProccessAccountUnlink(RequestLinkAccount.SocialType.SOCIAL_TW);
        });
    }

    /// <summary>
    /// Used only to serialise the token pair into the link proof.
    /// </summary>
    private class TwitterTokenInfo
    {
        public string token;
        public string secret;
    }
}
