/*
 * Slides a request panel down into place and back up, driven by the Open and Close commands of the
 * CUICanvas obtained through GetOrCreate. Awake subscribes both handlers and force-closes the
 * panel unless the close-on-awake flag is cleared. A forced open or close sets the position and
 * state immediately. Otherwise the content tweens over 0.2 seconds between its anchor and a point
 * 64 units above it, and State reaches Opened or Closed only when that tween completes.
 */
using System;
using DG.Tweening;
using Red;
using Sirenix.OdinInspector;
using UI.Core.ClientModels;
using UniRx;
using UnityEngine;

namespace UI.Core
{
    public class PlayerRequestAnimator : MonoBehaviour
    {
        [FoldoutGroup("Animator parameters", true), SerializeField] private bool _closeOnAwake = true;
        [FoldoutGroup("Animator parameters", true), SerializeField] private bool _disableContentOnClose = true;

        [FoldoutGroup("Components"),Required, SerializeField] private RectTransform _contents;

        /// <summary>
        /// This is the start point of the open tween and the end point of the close tween.
        /// </summary>
        private static readonly Vector3 ClosedPos = new Vector3(0, 64, 0);

        private CUIManager _managerContract;
        
        private CUICanvas _canvas;


        #region Unity lifecycle
        private void Awake()
        {
            _canvas = this.GetOrCreate<CUICanvas>();
            Bind();
            if(_closeOnAwake)
                _canvas.Close.Execute(true);
        }
        #endregion

        #region Open/Close
        private void Bind()
        {
            _canvas.Close.Subscribe(Close);
            _canvas.Open.Subscribe(Open);
            // Disabling the content here is undone by Open, which reactivates it before moving it.
            _canvas.OnClosed.Subscribe(_ =>
            {
                if (_disableContentOnClose)
                    _contents.gameObject.SetActive(false);
            });
        }
        
        public async void Open(bool force)
        {
            
            if(!_contents.gameObject.activeSelf)
                _contents.gameObject.SetActive(true);
            
            _canvas.State.Value = CanvasStage.Opening;

            if (force)
            {
                _contents.anchoredPosition3D = Vector3.zero;
                _canvas.State.Value = CanvasStage.Opened;
            }
            else
            {
                // The content jumps to the closed point first so the open tween always slides
                // down. DOKill then drops any close tween so its completion cannot mark the canvas
                // Closed.
                _contents.anchoredPosition = ClosedPos;
                _contents.DOKill();
                _contents.DOAnchorPos3D(Vector3.zero, .2f).SetEase(Ease.OutBack)
                    .OnComplete(() => _canvas.State.Value = CanvasStage.Opened);
            }
        }

        public void Close(bool force)
        {
            // Repeated non-forced closes are ignored once the canvas is Closed.
            if (!force && _canvas.State.Value == CanvasStage.Closed)
                return;
            _canvas.State.Value = CanvasStage.Closing;
            if (force)
            {
                // The content stays in place unless the closed handler disables it. A running open
                // tween is stopped, so it cannot mark the canvas Opened.
                _contents.DOKill();
                _canvas.State.Value = CanvasStage.Closed;
            }
            else
            {
                _contents.DOKill();
                _contents.DOAnchorPos3D(ClosedPos, .2f).SetEase(Ease.InSine)
                    .OnComplete(() => _canvas.State.Value = CanvasStage.Closed);
            }   
        }
        #endregion
    }
}
