/*
 * Runs the chat panel over one WebSocket at a time, joining a room per cluster. Incoming messages
 * are shown in a recycled pool of entries, and popup actions (friend, report, clan invite, reply)
 * are routed to the socket and to game-server packets. Start builds the tab map and picks the
 * first room. The contract's Config supplies the socket URI and the allowed rooms, opening
 * reconnects to the selected room, and closing detaches the socket. Every socket handler compares
 * its sender with _socket, so events from a replaced socket are ignored or close that socket.
 * JoinRoom reads _config.uri, so a config must arrive before the window opens.
 */
namespace UI.Windows.ChatWindow
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using BestHTTP.WebSocket;
    using UniRx.Async;
    using MiriZa.SDK.Localization;
    using Network;
    using Network.Models;
    using UI.Core;
    using UI.Windows.Popups;
    using UniRx;
    using Red;
    using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.UI;
    using Utils.Extensions;

    public class ChatWindow : MonoBehaviour, IPresenter
    {
        [SerializeField] private Transform _chatRoot;
        [SerializeField] private ChatEntry _chatEntryTemplate;
        [SerializeField] private ChatPopup _popup;
        [SerializeField] private InputField _messageInput;
        [SerializeField] private Button _messageSendButton;
        [FormerlySerializedAs("RoomsSelector")]
        [SerializeField] private GameObject _roomsSelector;
        [FormerlySerializedAs("Disconnected")]
        [SerializeField] private GameObject _disconnectedUI;
        [FormerlySerializedAs("Connecting")]
        [SerializeField] private GameObject _connectingUI;

        /// <summary>
        /// Filled once in Start from the child tabs. Dictionary.Add throws if two tabs carry the
        /// same cluster.
        /// </summary>
        private readonly Dictionary<ClusterType, ChatRoomSelector> _rooms = new Dictionary<ClusterType, ChatRoomSelector>();
        /// <summary>
        /// Oldest entry at the front; AddMessage recycles from the front and re-enqueues at the
        /// back.
        /// </summary>
        private readonly Queue<ChatEntry> _entries = new Queue<ChatEntry>();
        private float _openTime = 0.5f;
        private Network.ChatConfig _config;
        private BestHTTP.WebSocket.WebSocket _socket;
        private ClusterType _selectedRoom;
        /// <summary>
        /// Set by Reply, prepended to the next sent message and cleared by CloseInput.
        /// </summary>
        private string _replyPrefix = string.Empty;
        private float _joinedAt = 0;
        private CChatWindow _contract;

        public System.Type ContractType => typeof(CChatWindow);

        private void Awake()
        {
            _contract = this.GetOrCreate<CChatWindow>();
            _connectingUI.SetActive(false);
            _disconnectedUI.SetActive(false);

            // The popup starts hidden, and its four buttons are wired to the actions below.
            _popup.Hide(true);
            _popup.OnAddFriendClick += AddFriend;
            _popup.OnReportClick += Report;
            _popup.OnClanInviteClick += InviteToClan;
            _popup.OnReplyClick += Reply;

            Bind();
        }

        private async void Bind()
        {
            // Config updates go to SetConfig; the close and open commands drive socket teardown
            // and reconnect.
            _contract.Config.Subscribe(SetConfig);
            _contract.OnClosing.Subscribe(_ => OnClosing());
            _contract.OpenCommandEx.Subscribe(_ => OnOpening());
        }

        private void Start()
        {
            // The template stays hidden, so only its clones appear in the list.
            _chatEntryTemplate.gameObject.SetActive(false);

            // Starts from the cluster saved in settings. If no tab matches it, eu is used, which
            // needs a tab for eu to exist or the lookup below throws.
            _selectedRoom = SettingsManager.desiredCluster;
            var selected = false;

            var selectors = GetComponentsInChildren<ChatRoomSelector>(true);
            foreach (var selector in selectors)
            {
                _rooms.Add(selector.Cluster, selector);
                // Each lambda captures its own selector, so every tab joins its own cluster.
                selector.OnClick += cluster => JoinRoom(selector);

                if (selector.Cluster == _selectedRoom)
                {
                    selected = true;
                    // The highlight is reparented under the chosen tab, and a zero anchored
                    // position centres it on that tab.
                    _roomsSelector.transform.SetParent(selector.transform);
                    _roomsSelector.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                }
            }

            if (!selected)
            {
                _selectedRoom = ClusterType.eu;
                _roomsSelector.transform.SetParent(_rooms[_selectedRoom].transform);
                _roomsSelector.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            }

            _messageSendButton.onClick.AddListener(SendChatMessage);
            // Ending an edit also sends. A second call right after a send finds the cleared text
            // too short and only closes the input.
            _messageInput.onEndEdit.AddListener(str => SendChatMessage());
        }

        private void Update()
        {
            if (_connectingUI.activeSelf)
                _connectingUI.transform.Rotate(new Vector3(0,0,-150 * Time.deltaTime));
        }

        private void JoinRoom(ChatRoomSelector selector)
        {
            _roomsSelector.transform.SetParent(selector.transform);
            _roomsSelector.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            JoinRoom(selector.Cluster);
        }

        public void SetConfig(Network.ChatConfig config)
        {
            // Each tab is re-enabled and then hidden unless its enum name appears in the config's
            // room list. For example, with a list of only "eu", just the eu tab stays visible. The
            // match is by exact string.
            foreach (var cluster in _rooms.Keys)
            {
                _rooms[cluster].gameObject.SetActive(true);

                var rooms = config.Rooms();
                if (Array.IndexOf(rooms, cluster.ToString()) == -1)
                {
                    _rooms[cluster].gameObject.SetActive(false);
                }                    
            }

            // The stored config only affects the next JoinRoom; the current socket keeps its URI.
            _config = config;
        }

        public void MessageClicked(ChatMessageIn message)
        {
            _popup.Show(message);
        }

        private void Report(ChatMessageIn message)
        {
            // Reports are sent only over an open socket and are otherwise dropped.
            if (_socket != null && _socket.IsOpen)
                _socket.Send(JsonUtility.ToJson(new ChatReportOut(message.userId, message.name, message.message)));
        }

        private void Reply(ChatMessageIn message)
        {
            if (_socket == null || !_socket.IsOpen)
                return;

            // Rich tags are stripped so the prefix holds the plain name plus a comma and a space.
            // It is not shown in the field; SendChatMessage prepends it to what is typed.
            var text = $"{message.name.StripRichTags()}, ";
            StartCoroutine(ActivateInput(text));
        }

        private async void AddFriend(ChatMessageIn message)
        {
            // No popup opens for someone already in the friend list.
            if (FriendsHolder.IsFriend(message.userId))
                return;

            var popup = await App.UI.ResolveWindow<CFriendRequest>();
            var settings = new FriendRequestPopupSettings { PlayerName = message.name, PlayerLevel = message.level, ClanTag = message.clanTag };
            // Waits until the request popup starts closing to read its result.
            var requestPopupResult = await popup.OpenAndResultAsync(settings, ObserveWindowStage.Closing);
            if (requestPopupResult.Result == CommonPopupResult.Ok)
            {
                if (_socket != null && _socket.IsOpen)
                    _socket.Send(JsonUtility.ToJson(new FriendRequestOut(message.userId, SettingsManager.nick)));
                    
                // The game-server packet goes out on Ok even when the socket is closed, carrying
                // the popup's Tag.
                NetworkManager.Instance.SendPacket(new RequestAddFriend(message.userId, requestPopupResult.Tag, true));
            }
        }

        private void InviteToClan(ChatMessageIn message)
        {
            // A local line is added first, the server packet always goes out, and the chat-socket
            // notice only when the socket is open.
            AddMessage(new ChatMessageIn("Invitation for clan membership sent"));
            NetworkManager.Instance.SendPacket(new RequestClanInvite(message.userId));
            if (_socket != null && _socket.IsOpen)
                _socket.Send(JsonUtility.ToJson(new ClanInviteOut(message.userId, SettingsManager.nick)));
        }

        public void Close()
        {
            // With the popup showing, the first Close only hides it, and a later Close closes the
            // window.
            if (_popup.isActiveAndEnabled)
            {
                _popup.Hide(false);
                return;
            }

            _contract.Close();
        }

        private void OnClosing()
        {
            // If the popup is still active when the window closes, only the popup is hidden and
            // the socket is left as it is.
            if (_popup.gameObject.activeSelf)
            {
                _popup.Hide(true);
                return;
            }

            DetachCurrentSocket(_socket);
        }

        private void OnOpening()
        {
            // Old entries are hidden before reconnecting, so lines from a previous session don't
            // show during the join.
            ClearChat();
            JoinRoom(_selectedRoom);
        }

        private void SendChatMessage()
        {
            if (_socket == null || !_socket.IsOpen)
            {
                CloseInput();
                return;
            }
                
            var messageText = _messageInput.text.Trim();
            // Text under two characters after trimming is discarded. For example, " a " becomes
            // "a" and is rejected, while "ok" with a reply prefix goes out as the name, a comma
            // and "ok".
            if (messageText.Length < 2)
            {
                CloseInput();
                return;
            }
                
            messageText = _replyPrefix + messageText;
            _socket.Send(JsonUtility.ToJson(new ChatMessageOut(SettingsManager.nick, messageText)));
            CloseInput();
        }

        /// <summary>
        /// Yields nothing, so it runs to completion inside StartCoroutine: focus is set and the
        /// reply prefix is stored.
        /// </summary>
        private IEnumerator ActivateInput(string text)
        {
            _messageInput.Select();
            _messageInput.ActivateInputField();
            _replyPrefix = text;
            yield break;
        }

        private void CloseInput()
        {
            _replyPrefix = string.Empty;
            _messageInput.text = string.Empty;
            _messageInput.DeactivateInputField();
        }

        private void ClearChat()
        {
            // Entries are only hidden and stay in the queue. They show again only when AddMessage
            // recycles them as the oldest.
            foreach (var message in _entries)
                message.gameObject.SetActive(false);
        }

        private void JoinRoom(ClusterType room)
        {
            _selectedRoom = room;
            // The previous socket is detached first, so its late callbacks can no longer touch the
            // window.
            DetachCurrentSocket(_socket);

            _disconnectedUI.SetActive(false);
            // The spinner stays up until the first message arrives or an error replaces it with
            // the disconnected state.
            _connectingUI.SetActive(true);

            _socket = new BestHTTP.WebSocket.WebSocket(new Uri(_config.uri));
            _socket.OnMessage += OnMessageReceived;
            _socket.OnOpen += OnOpenSocket;
            _socket.OnErrorDesc += OnErrorDesc;
            _socket.OnClosed += OnClosedSocket;
            _socket.Open();
        }

        /// <summary>
        /// Takes the handlers off a socket, open or still connecting, and closes it.
        /// </summary>
        private void DetachCurrentSocket(BestHTTP.WebSocket.WebSocket webSocket)
        {
            if (webSocket == null)
                return;

            // The handlers come off before Close, so this socket's own close event never reaches
            // OnClosedSocket.
            webSocket.OnMessage -= OnMessageReceived;
            webSocket.OnOpen -= OnOpenSocket;
            webSocket.OnErrorDesc -= OnErrorDesc;
            webSocket.OnClosed -= OnClosedSocket;

            // The chat is cleared and the reference dropped only when the socket being detached is
            // the current one.
            if (_socket == webSocket)
            {
                ClearChat();
                _socket = null;
            }
            
            webSocket.Close();
        }

        private void OnOpenSocket(BestHTTP.WebSocket.WebSocket webSocket)
        {
            // A socket that finishes opening after being replaced is detached and closed here.
            if (_socket != webSocket)
            {
                DetachCurrentSocket(webSocket);
                return;
            }
                
            _joinedAt = Time.realtimeSinceStartup;
            // Joining happens only after open: the room's enum name and the access token are sent
            // as the first message.
            webSocket.Send(JsonUtility.ToJson(new JoinRoomOut(_selectedRoom.ToString(), SettingsManager.currentAccessToken)));
        }

        private void OnClosedSocket(BestHTTP.WebSocket.WebSocket webSocket, ushort code, string message)
        {
            // The chat clears on any close event that still reaches this handler, including one
            // from a socket dropped by OnErrorDesc, which keeps its handlers.
            ClearChat();
            
            if (_socket == webSocket)
                _socket = null;
        }

        /// <summary>
        /// An error from the current socket shows the disconnected state and drops the socket
        /// reference; one from a replaced socket changes nothing.
        /// </summary>
        private void OnErrorDesc(BestHTTP.WebSocket.WebSocket webSocket, string errorMessage)
        {
            Debug.LogError($"Error: {errorMessage}");
            if (_socket != webSocket)
                return;

            _connectingUI.SetActive(false);
            _disconnectedUI.SetActive(true);
            _socket = null;
        }

        private void OnMessageReceived(BestHTTP.WebSocket.WebSocket webSocket, string message)
        {
            // The first message of any kind is taken as proof of a working connection and hides
            // the spinner.
            if (_connectingUI.activeSelf)
                _connectingUI.SetActive(false);
            
            // The JSON is parsed twice: first into BaseChatAction to read the action field, then
            // into the full type for that action.
            var action = JsonUtility.FromJson<BaseChatAction>(message);
            if (action.action == "message")
            {
                var chatMessage = JsonUtility.FromJson<ChatMessageIn>(message);
                AddMessage(chatMessage);
            }
            else if (action.action == "friendRequest")
            {
                var friendRequest = JsonUtility.FromJson<FriendRequestIn>(message);
                FriendRequestReceived(friendRequest);
            }
            else if (action.action == "requestClanInvite")
            {
                var clanInvite = JsonUtility.FromJson<ClanInviteIn>(message);
                ClanRequestReceived(clanInvite);
            }
            else
            {
                Debug.Log($"Received unknown: {message}");
            }
        }

        private async void FriendRequestReceived(FriendRequestIn friendRequest)
        {
            var playerRequestPopup = await App.UI.ResolveWindow<CPlayerRequestPopup>();
            
            // If the request popup is already open, the request gets a BUSY answer and no second
            // popup opens.
            if(!playerRequestPopup.IsClosed.Value)
            {
                NetworkManager.Instance.SendPacket(new RequestAnswerFriend(-1, RequestAnswerFriend.BUSY, friendRequest.userId));
                return;
            }

            var settings = new PlayerRequestPopupSettings()
            {
                Text = TranslationManager.GetTranslation("popup.addfriendrequest"),
                ClanTag = friendRequest.clanTag,
                PlayerLevel = friendRequest.level,
                PlayerName = friendRequest.name
            };

            var result = await playerRequestPopup.OpenAndResultAsync(settings, ObserveWindowStage.Closing);
            var accept = result == PlayerRequestPopupResult.Accept;

            // The answer goes to the chat socket only when it is open, while the server packet is
            // always sent.
            if (_socket != null && _socket.IsOpen)
                _socket.Send(JsonUtility.ToJson(new FriendAnswerOut(friendRequest.userId, SettingsManager.nick, accept)));
            
            NetworkManager.Instance.SendPacket(new RequestAnswerFriend(-1, accept ? RequestAnswerFriend.ACCEPTED : RequestAnswerFriend.DECLINED, friendRequest.userId));
        }

        private async void ClanRequestReceived(ClanInviteIn clanInvite)
        {
            var acc = App.Network.Resolve<CAccountInfo>();
            // Clan invites are ignored when the account already has a clan.
            if (acc.HaveClan.Value)
                return;

            var playerRequestPopup = await App.UI.ResolveWindow<CPlayerRequestPopup>();

            if (!playerRequestPopup.IsClosed.Value)
            {
                // The busy answer uses RequestAnswerFriend with the sender's userId, the same as
                // for friend requests.
                NetworkManager.Instance.SendPacket(new RequestAnswerFriend(-1, RequestAnswerFriend.BUSY, clanInvite.userId));
                return;
            }
            
            var settings = new PlayerRequestPopupSettings()
            {
                Text = TranslationManager.GetTranslation("popup.inviteclanrequest"),
                ClanTag = clanInvite.clanTag,
                PlayerLevel = clanInvite.level,
                PlayerName = clanInvite.name
            };

            var result = await playerRequestPopup.OpenAndResultAsync(settings, ObserveWindowStage.Closing);
            var accept = result == PlayerRequestPopupResult.Accept;

            if (_socket != null && _socket.IsOpen)
                _socket.Send(JsonUtility.ToJson(new ClanInviteAnswerOut(clanInvite.clanId, SettingsManager.nick, accept)));
            
            // The answer to the server is keyed by clan id, not by the inviter's user id.
            NetworkManager.Instance.SendPacket(new RequestClanInviteAnswer(clanInvite.clanId, accept));
        }

        private void AddMessage(ChatMessageIn chatMessage)
        {
            ChatEntry entry;
            // New entries are created while the count is 0 to 50, giving at most 51. At 51, the
            // oldest is reused instead.
            if (_entries.Count > 50)
            {
                entry = _entries.Dequeue();
            }
            else
            {
                entry = Instantiate(_chatEntryTemplate, _chatRoot);
                // Subscribed only when the entry is created, so reused entries don't collect
                // duplicate handlers.
                entry.OnMessageClicked += MessageClicked;
            }

            _entries.Enqueue(entry);

            entry.gameObject.SetActive(true);
            // The newest message goes to the top of the list.
            entry.transform.SetAsFirstSibling();
            entry.Setup(chatMessage);            
        }
    }
}
