/*
 * Presents an incoming player request with a message and the sender's level, clan tag and name,
 * answered by Accept or Decline. Both buttons are interactable only while the CUICanvas state
 * reads Opened. Opening the contract starts an eight second timer that closes with Timeout. The
 * closed event clears that timer, so an answered popup is not closed a second time later.
 */
using System;
using DG.Tweening;
using Red;
using Sirenix.OdinInspector;
using TMPro;
using UI.Core;
using UI.Misc;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Object = UnityEngine.Object;

namespace UI.Windows.Popups
{
    public class PlayerRequestPopupWindow : MonoBehaviour, IPresenter
    {
        [BoxGroup("Components")]
        [SerializeField, Required]
        private Button _acceptButton;
        [BoxGroup("Components")]
        [SerializeField, Required]
        private Button _declineButton;
        
        [BoxGroup("Components")]
        [SerializeField, Required]
        private TextMeshProUGUI _text;
        
        [BoxGroup("Components")]
        [SerializeField, Required]
        private PlayerEntry _entry;
        
        private CPlayerRequestPopup _contract;
        private CUICanvas _canvas;
        /// <summary>
        /// Holds the timeout subscription for the current opening. It is cleared on close rather
        /// than disposed, so it can be reused.
        /// </summary>
        private readonly CompositeDisposable _dispose = new CompositeDisposable();
        
        public System.Type ContractType => typeof(CPlayerRequestPopup);
        
        private void Awake()
        {
            Bind();
        }
        
        private void Bind()
        {
            _contract = this.GetOrCreate<CPlayerRequestPopup>();
            _canvas = this.GetOrCreate<CUICanvas>();
            _contract
                .OpenCommand
                .Subscribe(Setup);
            
            var visible = _canvas
                .State
                .Select(s => s == CanvasStage.Opened);
            
            var accept = visible.ToReactiveCommand();
            accept.Subscribe(_ => Close(PlayerRequestPopupResult.Accept));
            accept.BindTo(_acceptButton);
            
            var decline = visible.ToReactiveCommand();
            decline.Subscribe(_ => Close(PlayerRequestPopupResult.Decline));
            decline.BindTo(_declineButton);

            _contract
                .OnOpening
                .Subscribe(_ => PopupEnabled());
            _contract
                .OnClosed
                .Subscribe(_ => PopupDisabled());
        }
        
        
        private void PopupEnabled()
        {
            // Eight seconds after opening with no answer, e.g. opened and ignored, the popup
            // closes itself with Timeout.
            Observable.Timer(TimeSpan.FromSeconds(8f)).Subscribe(_ => Close(PlayerRequestPopupResult.Timeout)).AddTo(_dispose);
        }

        private void PopupDisabled()
        {
            // Clear disposes the pending timer but leaves the composite usable for the next
            // PopupEnabled.
            _dispose.Clear();
        }

        private void Setup(PlayerRequestPopupSettings settings)
        {
            _text.text = settings.Text;
            _entry.Setup(settings.PlayerLevel, settings.ClanTag, settings.PlayerName);
        }
        
        private void Close(PlayerRequestPopupResult result) => _contract.Close(result);
    }
}
