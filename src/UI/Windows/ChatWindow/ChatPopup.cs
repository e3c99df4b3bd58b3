/*
 * Context popup for a chat message. Show stores the message, sets the sender's name, scales the
 * popup in and queues a close after 5 seconds. Each of the four buttons raises its event with the
 * stored message and then closes the popup. The clan-invite button is visible only when the local
 * player leads a clan with free slots.
 */
using DG.Tweening;

using System;
using UnityEngine;
using UnityEngine.UI;
using UI.Windows;

namespace UI.Windows.ChatWindow
{
    public class ChatPopup : MonoBehaviour
    {
        [SerializeField]
        Button _inviteToClanButton;
        [SerializeField]
        Button _addFriendButton;
        [SerializeField]
        Button _reportButton;
        [SerializeField]
        Button _replyButton;

        [SerializeField]
        private Text _nickText;

        public event Action<ChatMessageIn> OnAddFriendClick;
        public event Action<ChatMessageIn> OnReportClick;
        public event Action<ChatMessageIn> OnClanInviteClick;
        public event Action<ChatMessageIn> OnReplyClick;

        ChatMessageIn _messageSelected;

        public void Awake()
        {
            _addFriendButton.onClick.AddListener(AddFriendClick);
            _inviteToClanButton.onClick.AddListener(InviteToClanClick);
            _reportButton.onClick.AddListener(ReportClick);
            _replyButton.onClick.AddListener(ReplyClick);
        }

        public void Hide(bool force)
        {
            if(force)
            {
                transform.localScale = Vector3.zero;
                gameObject.SetActive(false);
            }
            else
            {
                ClosePopup(0f);
            }
        }

        /// <summary>
        /// With delay 0 this acts only when the popup is fully open (scale one), so a closed or
        /// still-animating popup is left alone. It first kills pending tweens, including the queued
        /// auto-close, then shrinks over 0.3 s and deactivates.
        /// </summary>
        private void ClosePopup(float delay)
        {
            if (transform.localScale != Vector3.one && delay == 0f)
                return;

            if (delay == 0f)
                transform.DOKill();

            transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InSine).SetDelay(delay).OnComplete(() => gameObject.SetActive(false));
        } 

        public void Show(ChatMessageIn message)
        {
            _messageSelected = message;

            _nickText.text = message.name; 
            gameObject.SetActive(true);

            // The button stays visible but stops reacting for senders whose clanId is nonzero.
            _inviteToClanButton.enabled = message.clanId == 0;
            _inviteToClanButton.gameObject.SetActive(MyClanInfo.haveClan && MyClanInfo.leaderId == GameBoard.PlayerId && MyClanInfo.members.Count < MyClanInfo.maxMembers);

            (transform as RectTransform).DOKill();
            // Resetting the scale after killing tweens restarts the grow animation from zero even
            // if an earlier open or close was running. The delayed close queued next is a separate
            // tween on the same transform.
            transform.localScale = Vector3.zero;
            transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutSine);

            ClosePopup(5);
        }

        private void AddFriendClick()
        {
            if (OnAddFriendClick != null)
                OnAddFriendClick(_messageSelected);
            ClosePopup(0);
        }

        private void ReportClick()
        {
            if (OnReportClick != null)
                OnReportClick(_messageSelected);
            ClosePopup(0);
        }

        private void InviteToClanClick()
        {
            if (OnClanInviteClick != null)
                OnClanInviteClick(_messageSelected);
            ClosePopup(0);
        }
                
        private void ReplyClick()
        {
            if (OnReplyClick != null)
                OnReplyClick(_messageSelected);
            ClosePopup(0);
        }
    }
}
