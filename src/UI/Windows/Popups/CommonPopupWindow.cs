/*
 * Presents the common popup through its contract. Opening passes settings to Setup, which writes
 * the body text and shows only the buttons the settings list. OK and Cancel each close the
 * contract with their result. Both are interactable only while the contract's state is Opened.
 */
using System.Linq;
using Red;
using Sirenix.OdinInspector;
using TMPro;
using UI.Core;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows.Popups
{
    public class CommonPopupWindow : MonoBehaviour, IPresenter
    {
        [BoxGroup("Components")]
        [SerializeField, Required]
        private Button _okButton;
        
        [BoxGroup("Components")]
        [SerializeField, Required]
        private Button _cancelButton;
        
        [BoxGroup("Components")]
        [SerializeField, Required]
        private TextMeshProUGUI _okButtonText;
        
        [BoxGroup("Components")]
        [SerializeField, Required]
        private TextMeshProUGUI _cancelButtonText;
        
        [BoxGroup("Components")]
        [SerializeField, Required]
        private TextMeshProUGUI _text;
        
        private CCommonPopup _contract;
        
        public System.Type ContractType => typeof(CCommonPopup);
        
        private void Awake()
        {
            Bind();
        }

        private void Bind()
        {
            _contract = this.GetOrCreate<CCommonPopup>();
            
            _contract
                .OpenCommand
                .Subscribe(Setup);
            
            // Buttons follow the contract's own state, so they stay locked while the popup
            // animates in or out.
            var visible = _contract
                .State
                .Select(s => s == CanvasStage.Opened);
            
            var ok = visible.ToReactiveCommand();
            ok.Subscribe(_ => Close(CommonPopupResult.Ok));
            ok.BindTo(_okButton);
            
            var cancel = visible.ToReactiveCommand();
            cancel.Subscribe(_ => Close(CommonPopupResult.Cancel));
            cancel.BindTo(_cancelButton);
        }

        private void Setup(CommonPopupSettings settings)
        {
            _text.text = settings.Text;
            
            // Buttons must not be null, since FirstOrDefault throws on a null sequence. Only the
            // first entry of each type is used and later duplicates are ignored.
            var ok = settings.Buttons.FirstOrDefault(a => a.Type == ButtonType.OK);
            var cancel = settings.Buttons.FirstOrDefault(a => a.Type == ButtonType.Cancel);
            
            SetupButton(ok, _okButton, _okButtonText);
            SetupButton(cancel, _cancelButton, _cancelButtonText);
        }

        private void SetupButton(ButtonSettings settings, Button button, TextMeshProUGUI buttonText)
        {
            // A type missing from the settings hides its button, so an Ok-only popup shows no
            // cancel button.
            button.gameObject.SetActive(settings != null);

            if (settings == null)
                return;

            // Falls back to the enum name when no label is given; e.g. ButtonType.Cancel shows
            // "Cancel".
            buttonText.text = settings.Text ?? settings.Type.ToString();
        }

        public void Close(int result) => _contract.Close((CommonPopupResult)result);
        private void Close(CommonPopupResult result) => _contract.Close(result);
    }
}
