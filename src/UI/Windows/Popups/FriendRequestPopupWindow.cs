/*
 * Presents a friend request popup showing the target player's level, clan tag and name, plus a
 * text field. Its OK button follows the state of the CUICanvas object from GetOrCreate rather than
 * the contract's own state. OK closes with Result Ok and the typed text as Tag. The public Close
 * sends a freshly constructed result with nothing set.
 */
using Red;
using Sirenix.OdinInspector;
using UI.Core;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UI.Misc;
namespace UI.Windows.Popups
{
    public class FriendRequestPopupWindow : MonoBehaviour, IPresenter
    {

        [BoxGroup("Components")]
        [SerializeField, Required]
        private Button _okButton;
        
        [BoxGroup("Components")]
        [SerializeField, Required]
        private PlayerEntry _entry;

        [BoxGroup("Components")]
        [SerializeField, Required]
        private InputField _input;
        
        private CFriendRequest _contract;
        private CUICanvas _canvas;

        public System.Type ContractType => typeof(CFriendRequest);
        
        private void Awake()
        {
            Bind();
        }
        
        private void Bind()
        {
            _contract = this.GetOrCreate<CFriendRequest>();
            _canvas = this.GetOrCreate<CUICanvas>();
            _contract
                .OpenCommand
                .Subscribe(Setup);
            
            // Visibility comes from the canvas object, not the contract, unlike the common and
            // account merge popups.
            var visible = _canvas
                .State
                .Select(s => s == CanvasStage.Opened);
            
            var ok = visible.ToReactiveCommand();
            ok.Subscribe(_ => Close(new FriendRequestPopupResult
            {
                Result = CommonPopupResult.Ok,
                Tag = _input.text
            }));
            ok.BindTo(_okButton);
        }
        
        private void Setup(FriendRequestPopupSettings settings)
        {
            // Clears text left from the previous opening so it is not sent again.
            _input.text = string.Empty;
            _entry.Setup(settings.PlayerLevel, settings.ClanTag, settings.PlayerName);
        }
        
        public void Close() => _contract.Close(new FriendRequestPopupResult());
        private void Close(FriendRequestPopupResult result) => _contract.Close(result);
    }
}
