/*
 * Slide-in top-list panel with seven entry rows cloned from a template at Start. A static instance
 * set in Awake lets the static Clear and UpdateInfo be called from elsewhere. Both need Start to
 * have run, because they use the cached rows. UpdateInfo writes sorted players into the rows and
 * rewrites only rows whose content changed. It puts the local player into the last row when that
 * player is outside the shown top. The add-friend handler takes the selected entry, asks for
 * confirmation in a popup and, on Ok, sends a friend request.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UI.Windows.Popups;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace UI.Windows.LeaderboardWindow
{
    public class LeaderboardPanel : MonoBehaviour
    {
        public RectTransform friendAddButton;

        private bool _opened = true;

        public Button closeButton;

        public Sprite OpenSprite;
        public Sprite CloseSprite;

        private static LeaderboardPanel _instance;

        [SerializeField]
        private LeaderBoardEntry _entryTemplate;
        private RectTransform _rt;
        /// <summary>
        /// Sorted-list index where the local player was last written. It is used to refresh that
        /// row when the rank moves even though the same player object is already there.
        /// </summary>
        private static int _myPlayerPos = 0;

        private Player[] _players;

        // cached number entries
        private LeaderBoardEntry[] _nicks;

        private Vector2 _openPos;
        private Vector2 _closedPos;

        void Awake()
        {
            _instance = this;
        }

        void Start()
        {
            _rt = GetComponent<RectTransform>();
            _openPos = _rt.anchoredPosition;
            _closedPos = new Vector2(_openPos.x, 186f);

            _nicks = new LeaderBoardEntry[7];
            for (int i = 0; i < 7; i++)
            {
                LeaderBoardEntry entry = Instantiate(_entryTemplate, _entryTemplate.transform.parent);
                entry.SetIndex(i);
                _nicks[i] = entry;
            }

            _entryTemplate.gameObject.SetActive(false);
            Clear();
            Close();
        }

        public static void Clear()
        {
            // clear cached entries

            _instance._players = new Player[_instance._nicks.Length];

            // clear UI
            foreach (var nick in _instance._nicks)
                nick.Reset(_instance.friendAddButton);

            _instance.friendAddButton.gameObject.SetActive(false);
        }

        public static void UpdateInfo(List<Player> sorted)
        {
            if (!_instance.gameObject.activeSelf)
                return;

            // When not playing, this starts true, so the local player is never pulled into the
            // last row.
            bool addedMyPlayer = !GameBoard.isPlaying;
            int sortedPos = 0, canvasPos = 0;

            foreach (var nick in _instance._nicks)
            {
                var player = sorted.Count > sortedPos ? sorted[sortedPos] : null;
                if (player != null && player.IsMe)
                    addedMyPlayer = true; // my player already in TOP list

                // not in top list, add my player instead last entry
                if (!addedMyPlayer && canvasPos == _instance._players.Length - 1)
                {
                    // Scans forward for the local player. For example, with seven rows and the
                    // local player 12th and not matched above, the seventh row gets sorted[11] and
                    // rank 12. If the player is not found, sortedPos stops on the last sorted
                    // index and that player fills the row.
                    while (sortedPos < sorted.Count - 1)
                    {
                        sortedPos++;

                        player = sorted[sortedPos];
                        if (!player.IsMe)
                            continue;

                        addedMyPlayer = true;
                        break; // found my player in list
                    }
                }

                // A row is skipped only when it already holds the same player. The local player's
                // row is rewritten whenever its sorted index moved, because its shown rank
                // changed.
                if (player != null && player.IsMe && _myPlayerPos != sortedPos)
                { }
                else if (_instance._players[canvasPos] == player)
                {
                    sortedPos++;
                    canvasPos++;
                    continue;
                }

                if (player != null && player.IsMe)
                {
                    _myPlayerPos = sortedPos;
                    // Only the local player's row gets a rank number, index plus one; other rows
                    // pass -1.
                    nick.UpdateData(player, sortedPos + 1);
                }
                else
                    nick.UpdateData(player, -1);

                _instance._players[canvasPos] = player;
                canvasPos++;
                sortedPos++;
            }
        }

        public void ButtonClick()
        {
            if (_opened)
                Close();
            else
                Open();
        }

        public void Close()
        {
            _opened = false;
            closeButton.image.sprite = OpenSprite;

            _rt.DOAnchorPos3D(_closedPos, 0.4f).SetEase(Ease.InSine);
        }

        public void Open()
        {
            _opened = true;
            closeButton.image.sprite = CloseSprite;

            _rt.DOAnchorPos3D(_openPos, 0.4f).SetEase(Ease.OutSine);
        }

        public async void OnClickAddFriend()
        {
            if (LeaderBoardEntry.selected == null)
                return;

            var entry = LeaderBoardEntry.selected;
            LeaderBoardEntry.selected.Deselect(true);

            var window = await App.UI.ResolveWindow<CFriendRequest>();
            var settings = new FriendRequestPopupSettings()
            {
                PlayerName = entry.NameOrDefault,
                PlayerLevel = entry.Level,
                ClanTag = null
            };
            var result = await window.OpenAndResultAsync(settings, UI.Core.ObserveWindowStage.Closing);
            if (result.Result == CommonPopupResult.Ok)
            {
                NetworkManager.Instance.SendPacket(new RequestAddFriend(entry.PlayerId, result.Tag, false));
            }
        }
    }
}
