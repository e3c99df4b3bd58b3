/*
 * Presents the account merge popup by binding to its contract, fetched through GetOrCreate on
 * Awake. Each open pushes settings through OpenCommand into Setup, which fills the button labels
 * and can hide the accept-local button. Each of the three buttons closes the contract with its own
 * result. The buttons are interactable only while the contract's state is Opened, so clicks during
 * opening or closing do nothing.
 */
using Red;
using Sirenix.OdinInspector;
using TMPro;
using UI.Core;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows.Popups
{
    public class AccountMergePopupWindow : MonoBehaviour, IPresenter
    {
        [BoxGroup("Components")]
        [SerializeField, Required]
        private Button _acceptLocalButton;
        
        [BoxGroup("Components")]
        [SerializeField, Required]
        private Button _acceptRemoteButton;
        
        [BoxGroup("Components")]
        [SerializeField, Required]
        private Button _cancelButton;
        
        [BoxGroup("Components")]
        [SerializeField, Required]
        private TextMeshProUGUI _acceptLocalButtonText;
        
        [BoxGroup("Components")]
        [SerializeField, Required]
        private TextMeshProUGUI _acceptRemoteButtonText;
        
        private CAccountMergePopup _contract;
        
        public System.Type ContractType => typeof(CAccountMergePopup);
        
        private void Awake()
        {
            Bind();
        }

        private void Bind()
        {
            _contract = this.GetOrCreate<CAccountMergePopup>();
            
            _contract
                .OpenCommand
                .Subscribe(Setup);
            
            var visible = _contract
                .State
                .Select(s => s == CanvasStage.Opened);
            
            // ToReactiveCommand ties the command's CanExecute to visibility. BindTo mirrors that
            // on the button's interactable flag and runs the command on click.
            var acceptLocal = visible.ToReactiveCommand();
            acceptLocal.Subscribe(_ => Close(AccountMergePopupResult.AcceptLocal));
            acceptLocal.BindTo(_acceptLocalButton);
            
            var acceptRemote = visible.ToReactiveCommand();
            acceptRemote.Subscribe(_ => Close(AccountMergePopupResult.AcceptRemote));
            acceptRemote.BindTo(_acceptRemoteButton);
            
            var cancel = visible.ToReactiveCommand();
            cancel.Subscribe(_ => Close(AccountMergePopupResult.Cancel));
            cancel.BindTo(_cancelButton);
        }

        private void Setup(AccountMergePopupSettings settings)
        {
            _acceptRemoteButtonText.text = settings.AcceptRemote;
            
            // The local label is only written when that button shows; a hidden button keeps
            // whatever text it had before.
            _acceptLocalButton.gameObject.SetActive(settings.AcceptLocalEnabled);
            if (settings.AcceptLocalEnabled)
                _acceptLocalButtonText.text = settings.AcceptLocal;
        }

        /// <summary>
        /// Takes the result as an int, cast straight to AccountMergePopupResult, so the number must
        /// match one of its values.
        /// </summary>
        public void Close(int result) => _contract.Close((AccountMergePopupResult)result);
        private void Close(AccountMergePopupResult result) => _contract.Close(result);
    }
}
