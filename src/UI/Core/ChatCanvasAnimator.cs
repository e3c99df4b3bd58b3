/*
 * Animates a chat panel open and closed in response to the Open and Close commands of the
 * CUICanvas obtained through GetOrCreate, and reports progress through that canvas's State. Awake
 * records where the chat content starts, subscribes the handlers, then force-closes the panel so
 * it starts hidden. Opening sends a shadow request for the canvas to the UI manager. It then
 * either snaps the social and chat content into place or tweens them over 0.2 seconds while fading
 * in, and closing reverses this. State becomes Opening or Closing at once, and Opened or Closed
 * when the snap or tween finishes.
 */
using System;
using DG.Tweening;
using Red;
using Sirenix.OdinInspector;
using UI.Core.ClientModels;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Core
{
    public class ChatCanvasAnimator : MonoBehaviour
    {
        [FoldoutGroup("Components", false),Required, SerializeField] private CanvasGroup _canvasGroup;
        [FoldoutGroup("Components"),Required, SerializeField] private RectTransform _chatContent;
        [FoldoutGroup("Components"),Required, SerializeField] private RectTransform _socialContent;
        
        [FoldoutGroup("Animator parameters", true), SerializeField] private bool _disableContentOnClose = true;


        
        /// <summary>
        /// The chat content slides here when closing and starts here when opening, 280 units left
        /// of its anchor.
        /// </summary>
        private static readonly Vector3 ClosedPosition = new Vector3(-280 , 0, 0);
        
        private CUIManager _managerContract;
        
        private CUICanvas _canvas;
        private Vector3 _initialPosition;

        #region Unity lifecycle
        private void Awake()
        {
            _canvas = this.GetOrCreate<CUICanvas>();
            // This is captured before any close can move the content, so Open can always return
            // the content to this spot.
            _initialPosition = _chatContent.anchoredPosition3D;
            Bind();
            _canvas.Close.Execute(true);
        }
        #endregion

        #region Open/Close
        private void Bind()
        {
            _canvas.Close.Subscribe(Close);
            _canvas.Open.Subscribe(Open);
            // When the canvas raises OnClosed, the chat content is deactivated; Open reactivates
            // it before animating.
            _canvas.OnClosed.Subscribe(_ =>
            {
                if (_disableContentOnClose)
                    _chatContent.gameObject.SetActive(false);
            });
        }

        
        
        public async void Open(bool force)
        {
            
            if(!_chatContent.gameObject.activeSelf)
                _chatContent.gameObject.SetActive(true);
            
            _canvas.State.Value = CanvasStage.Opening;
            // The manager is resolved on the first open and then cached. The code after the await
            // may run on a later frame, while State already reads Opening.
            if (_managerContract == null)
                _managerContract = await App.UI.ResolveManager();

            _managerContract.RequestShadowCommand.Execute(new UIShadowRequest(_canvas));

            if (force)
            {
                _socialContent.anchoredPosition = Vector2.zero;
                _chatContent.anchoredPosition3D = _initialPosition;
                _canvasGroup.alpha = 1;
                _canvas.State.Value = CanvasStage.Opened;
            }
            else
            {
                _canvasGroup.alpha = 0;


                _socialContent.DOAnchorPos3D(Vector3.zero, .2f).SetEase(Ease.OutBack);
                
                // This stops a running close tween so its completion cannot set the state to
                // Closed after the open starts.
                _chatContent.DOKill();
                _chatContent.anchoredPosition = ClosedPosition;
                _chatContent.DOAnchorPos3D(_initialPosition, .2f).SetEase(Ease.OutSine)
                    .OnComplete(() => _canvas.State.Value = CanvasStage.Opened);
                
                _canvasGroup.DOFade(1, .2f);
            }
        }

        public void Close(bool force)
        {

            // A non-forced close of a canvas that is already Closed does nothing. Forced closes
            // always run, which the close in Awake relies on.
            if (!force && _canvas.State.Value == CanvasStage.Closed)
                return;
            _canvas.State.Value = CanvasStage.Closing;
            if (force)
            {
                // A forced close stops the chat tween and hides the panel by alpha only, leaving
                // the content positions unchanged.
                _chatContent.DOKill();
                _canvas.State.Value = CanvasStage.Closed;
                _canvasGroup.alpha = 0;
            }
            else
            {
                _socialContent.DOAnchorPos3D(new Vector3(0, -100, 0), .2f).SetEase(Ease.InBack);
                
                _chatContent.DOKill();
                _chatContent.DOAnchorPos3D(ClosedPosition, .2f).SetEase(Ease.InSine)
                    .OnComplete(() => _canvas.State.Value = CanvasStage.Closed);
                _canvasGroup.DOFade(0, .2f);
            }

        }
        #endregion
    }
}
