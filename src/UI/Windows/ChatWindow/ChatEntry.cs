/*
 * Displays one chat line. Setup fills the level badge, the nick (with the clan tag when there is
 * one), the message text and its age from a received message. A coroutine keeps the age text
 * current while the entry is enabled. A click forwards the message through OnMessageClicked,
 * except when it has userId -1 or comes from the local player.
 */
namespace UI.Windows.ChatWindow
{
    using System;
    using System.Collections;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Utils.Extensions;

    public class ChatEntry : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private TextMeshProUGUI _levelText;
        [SerializeField] private Image _levelImage;
        [SerializeField] private TextMeshProUGUI _ago;
        [SerializeField] private Text _nickText;
        [SerializeField] private Text _messageText;
        
        /// <summary>
        /// Starts with an empty handler, so the click path can invoke it without a null check.
        /// </summary>
        public event Action<ChatMessageIn> OnMessageClicked = (a) => { };
        
        private int _level = 1;
        private long _time = 0;
        /// <summary>
        /// Captured in Awake so that Setup can restore it on a reused entry after an earlier
        /// message with userId -1 turned the nick grey.
        /// </summary>
        private Color _originalNickColor;
        private ChatMessageIn _chatMessage;
        
        public int Level
        {
            get { return _level; }
            // The setter always shows the badge, and Setup hides it again afterwards for userId
            // -1, so Level must be assigned before that check.
            set
            {
                _level = value;
                _levelImage.gameObject.SetActive(true);
                _levelImage.color = ColorUtils.GetPlayerLevelColor(value);
                _levelText.text = value.ToString();
            }
        }

        private void Awake()
        {
            _originalNickColor = _nickText.color;
        }

        private void OnEnable()
        {
            // Unity stops coroutines when the object is disabled, so the refresh loop is started
            // again on every enable.
            StartCoroutine(RefreshTime());
        }

        public void Setup(ChatMessageIn chatMessage)
        {
            _chatMessage = chatMessage;
            // Stores the send time as an absolute GMT second. For example, at now 1000 with
            // secondsAgo 30, _time is 970, and a refresh at 1020 shows 50 seconds.
            _time = TimeUtils.GetGMTInSec() - chatMessage.secondsAgo;
            Level = chatMessage.level;

            var nickText = _chatMessage.name.BacteriaName(true);
            if (chatMessage.clanId > 0 && !string.IsNullOrEmpty(chatMessage.clanTag))
            {
                // The clan tag and the nick are joined with rich-text color tags around the tag
                // and the separator.
                _nickText.text = string.Format("<color={0}>{1}</color><color=black>|</color>{2}", "black", chatMessage.clanTag, nickText);
            }
            else
                _nickText.text = nickText;
            
            _messageText.text = chatMessage.message;

            _ago.text = TimeUtils.ConvertSecondsToString(chatMessage.secondsAgo) + " ago";

            if (chatMessage.userId == -1)
            {
                _levelImage.gameObject.SetActive(false);
                _nickText.color = new Color(0.5f, 0.5f, 0.5f, 1);
            }
            else
            {
                _levelImage.gameObject.SetActive(true);
                _nickText.color = _originalNickColor;
            }
        }
        
        private IEnumerator RefreshTime()
        {
            // One waiter object is reused for every wait. The first refresh comes 20 seconds after
            // enabling, because Setup has already written the initial text.
            var waiter = new WaitForSeconds(20);
            while (true)
            {
                yield return waiter;
                var seconds = (int)(TimeUtils.GetGMTInSec() - _time);
                _ago.text = TimeUtils.ConvertSecondsToString(seconds) + " ago";
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (_chatMessage.userId == -1 || GameBoard.PlayerId == _chatMessage.userId)
                return;

            OnMessageClicked(_chatMessage);
        }
    }
}
