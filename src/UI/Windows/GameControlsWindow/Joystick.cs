/*
 * Turns drags into a direction vector, at most length 1, on the game controls contract. Each
 * physics step projects that direction through the battle camera into world-space move and shoot
 * points. In floating mode, drags come from TouchManager's static events and the joystick jumps to
 * where the drag starts. AwakeConstruct must run first: it resolves the contract and cameras and
 * subscribes to the hand brake, floating and swap settings. On WebGL it deactivates the object
 * instead.
 */
using System;
using Battle.Manager;
using Managers;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Array = System.Array;

namespace UI.Windows.GameControlsWindow
{
    public class Joystick : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
    {
        public Image Back;
        public Image Knob;
        public RectTransform toucher;

        private Camera _battleCamera;
        private Camera _uiCamera;

        private RectTransform _canvasRoot;
        private RectTransform _rt;

        private Vector2 _initialPos;
        private Vector2 _swappedPos;
        private Vector2 _joystickPosInRootCanvas;
        private Vector2 _toucherInitialPos;

        private bool _handBrake   = false;
        private bool _isFloating  = false;
        private bool _isSwapped   = false;

        private CGameControlsWindow _contract;
        private readonly CompositeDisposable _dispose = new CompositeDisposable();

        public void AwakeConstruct(Red.RContainer context)
        {
            _rt       = Back.rectTransform;
            _contract = context.Resolve<CGameControlsWindow>();
            
            _contract.ResetControls.Subscribe(_ => ResetToZero());

            _initialPos    = _rt.anchoredPosition;
            // The swapped position mirrors the x offset, so (200, 150) becomes (-200, 150).
            _swappedPos    = new Vector2(-_initialPos.x, _initialPos.y);
            _toucherInitialPos = toucher.anchoredPosition;
            _canvasRoot    = transform.root.GetComponent<RectTransform>();
            _uiCamera      = context.Resolve<CCameraManager>().UICamera.Value;
            _battleCamera  = context.Resolve<CCameraManager>().BattleCamera.Value;
            var settings =  App.Common.Resolve<CSettings>();
            
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                gameObject.SetActive(false);
            }
            else
            {
                settings.HandBrake.Subscribe(b => _handBrake                                = b).AddTo(_dispose);
                settings.FloatingJoystick.Subscribe(SetFloating).AddTo(_dispose);

                settings.SwapControls.Subscribe(RefreshSwappedPosition).AddTo(_dispose);
            }
        }

        private void FixedUpdate()
        {
            // Skips the step while no UI camera is known, for example before AwakeConstruct runs.
            if (_uiCamera == null) return;

            var normalPoint = _contract.Normal.Value;

            var centerPoint = new Vector2(Screen.width / 2, Screen.height / 2);
            var offsetPoint = new Vector2(normalPoint.x, normalPoint.y);

            // Normal is scaled by screen height on both axes so they share one pixel unit, then
            // offset from the screen center. On 1920x1080, a normal of (0.5, 0) maps to (1500,
            // 540).
            var movePoint = offsetPoint * Screen.height + centerPoint;

            _contract.MovePoint.Value = _battleCamera.ScreenToWorldPoint(movePoint).ToVector2();

            // The shoot point uses the unit direction, so it lies one screen height from center.
            // It is skipped at zero, where the previous shoot point is kept.
            if (normalPoint != Vector2.zero)
            {
                Vector2 normalize = normalPoint.normalized;
                Vector2 normalizePoint = new Vector2(normalize.x, normalize.y) * Screen.height + centerPoint;
                _contract.SplitShootWorldPoint.Value = _battleCamera.ScreenToWorldPoint(normalizePoint).ToVector2();
            }
            
            _contract.Normal.Value    = normalPoint;
        }

        public void OnEndDrag(PointerEventData pointer)
        {
            // Releasing keeps the current direction unless the hand brake is on or the knob is
            // within 0.2 of center. For example, a magnitude of 0.15 stops and 0.5 keeps moving.
            if (_handBrake || _contract.Normal.Value.magnitude < 0.2f)
            {
                ResetToZero();
            }

            if (_isFloating)
            {
                Knob.enabled = false;
                Back.enabled = false;
            }
        }

        private void ResetToZero()
        {
            _contract.Normal.Value = Knob.rectTransform.anchoredPosition = Vector2.zero;
            // The move point resets to the world point under the screen center, which matches a
            // zero normal in FixedUpdate.
            _contract.MovePoint.Value = _battleCamera.ScreenToWorldPoint(new Vector2(Screen.width / 2, Screen.height / 2)).ToVector2();
        }

        public void OnDrag(PointerEventData pointer)
        {
            // Suppressed drags leave Normal untouched.
            if (_contract.SuppressJoystick.Value) return;

            var dir = _contract.Normal.Value;
            var joystickRect = _rt.rect;

            Vector2 pointerPosition = ConvertScreenToCanvas(pointer.position);

            // The pointer offset from the joystick center is divided by 40% of the joystick width
            // and clamped to length 1. With a width of 200, an offset of 80 gives full deflection,
            // and the knob is drawn up to 100 units away.
            dir.x = pointerPosition.x - _joystickPosInRootCanvas.x;
            dir.y = pointerPosition.y - _joystickPosInRootCanvas.y;
            dir /= joystickRect.width * 0.4f;

            if (dir.magnitude > 1f) dir.Normalize();

            Knob.rectTransform.anchoredPosition = dir * joystickRect.width / 2;
            _contract.Normal.Value = dir;
        }

        private void RefreshSwappedPosition(bool swapped)
        {
            _isSwapped = swapped;
            toucher.anchoredPosition =
                _isSwapped ? new Vector2(-_toucherInitialPos.x, _toucherInitialPos.y) : _toucherInitialPos;

            _rt.anchoredPosition = swapped ? _swappedPos : _initialPos;

            // A positive x anchors to the bottom-left corner, and anything else anchors to the
            // bottom-right.
            if (_rt.anchoredPosition.x > 0)
            {
                _rt.anchorMin = _rt.anchorMax = new Vector2(0, 0);
            }
            else
            {
                _rt.anchorMin = _rt.anchorMax = new Vector2(1, 0);
            }
        }

        public void OnBeginDrag(PointerEventData pointer)
        {
            if (_contract.SuppressJoystick.Value) return;

            if (_isFloating)
            {
                Knob.enabled = true;
                Back.enabled = true;

                // Floating mode moves the joystick to the drag start by converting the canvas
                // point to world space and then into the parent's local space.
                _joystickPosInRootCanvas = ConvertScreenToCanvas(pointer.position);

                var localPos =  transform.parent.InverseTransformPoint(_canvasRoot.TransformPoint(_joystickPosInRootCanvas)); 

                _rt.localPosition = localPos;
            }
            else
            {
                // Fixed mode uses the joystick's own screen position as its center.
                Vector2 centerPoint = RectTransformUtility.WorldToScreenPoint(_uiCamera, transform.position);
                _joystickPosInRootCanvas = ConvertScreenToCanvas(centerPoint);
            }
        }

        private Vector2 ConvertScreenToCanvas(Vector2 pos)
        {
            Vector2 locPos; //local pointer position in rect
            
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRoot, pos, _uiCamera, out locPos);
            return locPos;
        }

        /// <summary>
        /// Clamps v into the range from min to max.
        /// </summary>
        private float TrimValue(float v, float min, float max)
        {
            return Mathf.Max(min, Mathf.Min(v, max));
        }

        /// <summary>
        /// Floating mode hides and fades the joystick until a drag begins and listens to global
        /// TouchManager drags. Turning it off restores full opacity, removes those handlers and
        /// reapplies the fixed position.
        /// </summary>
        private void SetFloating(bool isFloating)
        {
            _isFloating = isFloating;

            if (isFloating)
            {
                Knob.enabled = false;
                Back.enabled = false;

                Knob.color = new Color(1f, 1f, 1f, 0.2f);
                Back.color = new Color(1f, 1f, 1f, 0.2f);

                toucher.gameObject.SetActive(false);

                TouchManager.OnBeginDragEvent += OnBeginDrag;
                TouchManager.OnDragEvent      += OnDrag;
                TouchManager.OnEndDragEvent   += OnEndDrag;
            }
            else
            {
                Knob.enabled = true;
                Back.enabled = true;

                Knob.color = new Color(1f, 1f, 1f, 1f);
                Back.color = new Color(1f, 1f, 1f, 1f);

                toucher.gameObject.SetActive(true);

                TouchManager.OnBeginDragEvent -= OnBeginDrag;
                TouchManager.OnDragEvent      -= OnDrag;
                TouchManager.OnEndDragEvent   -= OnEndDrag;

                RefreshSwappedPosition(_isSwapped);
            }
        }

        /// <summary>
        /// The static TouchManager handlers are removed here as well, since static events would
        /// otherwise keep calling into a destroyed joystick.
        /// </summary>
        private void OnDestroy()
        {
            _dispose.Clear();
            TouchManager.OnBeginDragEvent -= OnBeginDrag;
            TouchManager.OnDragEvent      -= OnDrag;
            TouchManager.OnEndDragEvent   -= OnEndDrag;
        }
    }
}
