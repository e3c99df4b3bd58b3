/*
 * Implements the shoot button for the second control scheme. A click executes the contract's
 * ShootCommand. The button is shown only while ControlsV2 is true and moves to the mirrored side
 * when controls are swapped. On WebGL it is deactivated before any contract or settings are
 * touched. Both settings subscriptions are kept in _dispose, which is cleared when the object is
 * destroyed.
 */
using Red;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;


namespace UI.Windows.GameControlsWindow
{
    public class FeedButton : MonoBehaviour, IPointerClickHandler
    {
        public static FeedButton Instance { get; private set; }

        private RectTransform _rt;

        private Vector2 _initialPos;
        private Vector2 _swappedPos;

        private CGameControlsWindow _contract;
        private readonly CompositeDisposable _dispose = new CompositeDisposable();

        public void AwakeConstruct(RContainer context)
        {
            Instance = this;

            _rt = GetComponent<RectTransform>();
            _initialPos = _rt.anchoredPosition;
            // Mirrors only the horizontal offset. For example, (-120, 80) becomes (120, 80).
            _swappedPos = new Vector2(-_initialPos.x, _initialPos.y);

            // Returns before _contract is resolved and before anything is subscribed, so on WebGL
            // the button stays inactive and holds no subscriptions.
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                gameObject.SetActive(false);
                return;
            }

            _contract = context.Resolve<CGameControlsWindow>();

            var settings = App.Common.Resolve<CSettings>();
            settings.SwapControls.Subscribe(RefreshSwappedPosition).AddTo(_dispose);
            settings.ControlsV2.Subscribe(b => gameObject.SetActive(b)).AddTo(_dispose);
        }

        private void OnDestroy()
        {
            _dispose.Clear();
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            _contract.ShootCommand.Execute();
        }

        private void RefreshSwappedPosition(bool swapped)
        {
            _rt.anchoredPosition = swapped ? _swappedPos : _initialPos;

            // A positive x after mirroring is anchored to the bottom-left corner, and any other x
            // to the bottom-right. This keeps the offset measured from the edge it points away
            // from.
            if (_rt.anchoredPosition.x > 0)
            {
                _rt.anchorMin = _rt.anchorMax = new Vector2(0, 0);
                return;
            }

            _rt.anchorMin = _rt.anchorMax = new Vector2(1, 0);
        }
    }
}
