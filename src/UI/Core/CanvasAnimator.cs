using System.Collections;
using DG.Tweening;
using Red;
using UI.Core.ClientModels;
using UniRx;
using UnityEngine;

namespace UI.Core
{
    /// <summary>
    /// Default window animator: fades the window's CanvasGroup in and out and moves the shared
    /// stage through Opening to Opened and Closing to Closed. A forced change is immediate.
    /// Like the chat and request animators, it deactivates the window once closed and activates it
    /// on open, so the window's OnEnable runs at every opening.
    /// </summary>
    public class CanvasAnimator : MonoBehaviour
    {
        [SerializeField] private float _duration = 0.2f;
        [Tooltip("Dim the screen under the window and count it as an open window (back key)")]
        [SerializeField] private bool _requestShadow = true;
        [SerializeField] private bool _disableContentOnClose = true;

        private CanvasGroup _canvasGroup;
        private CUICanvas _canvas;
        private CUIManager _managerContract;
        private Tween _tween;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            if (_canvasGroup == null)
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();

            _canvas = this.GetOrCreate<CUICanvas>();
            _canvas.Open.Subscribe(Open);
            _canvas.Close.Subscribe(Close);
            _canvas.Close.Execute(true);
            // Subscribed after the first close, so every component of the window wakes with it.
            _canvas.OnClosed.Subscribe(_ => SleepIfClosed());
        }

        // A window closed from the start sleeps from its next frame, once every component on it has started.
        private IEnumerator Start()
        {
            yield return null;
            SleepIfClosed();
        }

        private void SleepIfClosed()
        {
            if (_disableContentOnClose && _canvas.State.Value == CanvasStage.Closed)
                gameObject.SetActive(false);
        }

        private void Open(bool force)
        {
            var stage = _canvas.State.Value;
            if (!force && (stage == CanvasStage.Opening || stage == CanvasStage.Opened))
                return;

            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            // A running close must not mark the window Closed after this open.
            KillTween();
            _canvas.State.Value = CanvasStage.Opening;
            if (_requestShadow)
                RequestShadow();

            if (force || _duration <= 0)
            {
                _canvasGroup.alpha = 1;
                _canvas.State.Value = CanvasStage.Opened;
            }
            else
            {
                _tween = _canvasGroup.DOFade(1, _duration)
                    .OnComplete(() => _canvas.State.Value = CanvasStage.Opened);
            }
        }

        private void Close(bool force)
        {
            var stage = _canvas.State.Value;
            if (!force && (stage == CanvasStage.Closing || stage == CanvasStage.Closed))
                return;

            KillTween();
            _canvas.State.Value = CanvasStage.Closing;

            if (force || _duration <= 0)
            {
                _canvasGroup.alpha = 0;
                _canvas.State.Value = CanvasStage.Closed;
            }
            else
            {
                _tween = _canvasGroup.DOFade(0, _duration)
                    .OnComplete(() => _canvas.State.Value = CanvasStage.Closed);
            }
        }

        private async void RequestShadow()
        {
            if (_managerContract == null)
                _managerContract = await App.UI.ResolveManager();

            // The window may have closed while the manager was awaited.
            if (_canvas.State.Value == CanvasStage.Opening || _canvas.State.Value == CanvasStage.Opened)
                _managerContract.RequestShadowCommand.Execute(new UIShadowRequest(_canvas));
        }

        private void KillTween()
        {
            if (_tween == null) return;
            _tween.Kill();
            _tween = null;
        }

        private void OnDestroy()
        {
            KillTween();
        }
    }
}
