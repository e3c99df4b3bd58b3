/*
 * Presents the HUD button bar by binding buttons and text fields to the reactive properties of its
 * CButtonsWindow contract, so their visibility and text follow game state. Clicks either toggle
 * fullscreen locally or resolve another window contract and open it. The friends click sends a
 * friend-list request before it opens its window.
 */
using Red;
using TMPro;
using UI.Core;
using UI.Windows.ChatWindow;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utils.Extensions;

namespace UI.Windows.ButtonsWindow
{
    public class ButtonsWindow : MonoBehaviour, IPresenter
    {
        [SerializeField] private Button            _menuButton;
        [SerializeField] private Button            _clanButton;
        [SerializeField] private Button            _friendsButton;
        [SerializeField] private Button            _fullscreenButton;
        [SerializeField] private Button            _chatButton;

        [SerializeField] private GameObject        _coinsObject;
        [SerializeField] private TextMeshProUGUI   _coinsText;
        [SerializeField] private TextMeshProUGUI   _score;

        private CButtonsWindow _contract;

        public System.Type ContractType => typeof(CButtonsWindow);

        private async void Awake()
        {
            // Awake is async void, so Bind runs in a later continuation. Until the contract
            // resolves, the buttons have no listeners and keep their scene visibility.
            _contract = await this.GetOrCreate<CButtonsWindow>();
            Bind();
        }

        private void Bind()
        {
            // CoinsTarget is the only contract member this presenter writes. It hands back the
            // coins label's RectTransform.
            _contract.CoinsTarget.Value = _coinsText.rectTransform;
            _contract.Coins.SubscribeToText(_coinsText);
            _contract.MenuCommand.BindTo(_menuButton);
            // The menu button appears only while InBattleNow is true, which the contract derives
            // from spectating or a battle session.
            _contract.InBattleNow.Subscribe(active => _menuButton.gameObject.SetActive(active));

            _friendsButton.onClick.AddListener(FriendsClick);
            _fullscreenButton.onClick.AddListener(FullscreenClick);
            _contract.InMenuNow.Subscribe(m =>
            {
                _friendsButton.gameObject.SetActive(m);
                _fullscreenButton.gameObject.SetActive(m);
            });

            _clanButton.onClick.AddListener(ClanClick);
            _contract.ClanButtonActive.Subscribe(show => _clanButton.gameObject.SetActive(show));

            _chatButton.onClick.AddListener(ChatClick);
            _contract.ChatButtonActive.Subscribe(chatAvailable => _chatButton.gameObject.SetActive(chatAvailable));

            // The localized "Misc_Score" text serves as a format pattern with the score as
            // argument {0}. It is looked up again for each new score value.
            _contract.HiScore.Select(score => string.Format(MiriZa.SDK.Localization.TranslationManager.GetTranslation("Misc_Score"), score))
                             .SubscribeToText(_score);
            // The score label and the coin counter share one visibility flag.
            _contract.ScoreActive.Subscribe(active =>
            {
                _score.gameObject.SetActive(active);
                _coinsObject.gameObject.SetActive(active);
            });
        }

        private async void FriendsClick()
        {
            // The request goes out before awaiting the window, so it is sent even while the window
            // is still resolving.
            NetworkManager.Instance.SendPacket(new RequestFriendList());

            CFriendsWindow window = await App.UI.ResolveWindow<CFriendsWindow>();
            window.Open();
        }

        private void FullscreenClick()
        {
            Screen.fullScreen = !Screen.fullScreen;
        }

        private async void ClanClick()
        {
            CClanWindow window = await App.UI.ResolveWindow<CClanWindow>();
            window.Open();
        }

        private async void ChatClick()
        {
            CChatWindow window = await App.UI.ResolveWindow<CChatWindow>();
            window.Open();
        }
    }
}
