/*
 * Drives one leaderboard row. It shows a "position. name" label, a level badge, and a nick colour
 * for the current player, a friend or anyone else, and lets a tap select the row. Selection is
 * shared across all rows through the static selected field, so at most one row is scaled up at a
 * time. The single plus button handed in through Reset moves between rows instead of each row
 * owning one. SetIndex should run before Reset or UpdateData, since both build the label from the
 * stored index. Reset must run before any click because it supplies the plus button.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Windows.LeaderboardWindow
{
    public class LeaderBoardEntry : MonoBehaviour, IPointerClickHandler
    {
        public enum EntryType
        {
            Normal = 0, Me = 1, Friend = 2
        }

        [SerializeField] private TextMeshProUGUI _levelText = null;
        [SerializeField] private Image _levelImage = null;
        [SerializeField] private Image _bgImage = null;
        
        /// <summary>
        /// Shared by every row, so selecting one row deselects the previous one; null when no row
        /// is selected.
        /// </summary>
        public static LeaderBoardEntry selected = null;
        
        private const string template = "{0}. {1}";

        public GameObject buttonMarker;
        public Text text;

        private RectTransform _plusButton;
        private Coroutine _deselectRoutine;

        /// <summary>
        /// -1 marks an empty row; OnPointerClick ignores any id at or below zero.
        /// </summary>
        private int _playerId = -1;
        
        private string _name;
        private string _nameOrDefault;
        public string Name => _name;
        public string NameOrDefault => _nameOrDefault;

        public int PlayerId => _playerId;

        private int _level = 1;
        public int Level
        {
            get => _level; 
            // Setting the level also shows the badge, which Reset and an empty UpdateData hide,
            // and recolours it for the new value.
            set
            {
                _level = value;
                _levelImage.gameObject.SetActive(true);
                _levelImage.color = ColorUtils.GetPlayerLevelColor(value);
                _levelText.text = value.ToString();
            }
        }

        private int _index;

        public void Reset(RectTransform plusButton)
        {
            text.color = Config.NORMAL_NICK_COLOR;
            text.text = string.Format(template, _index + 1, "");
            _playerId = -1;
            _levelImage.gameObject.SetActive(false);
            _plusButton = plusButton;
        }

        public void UpdateData(Player player, int overridePos = -1)
        {
            // A selected row whose player leaves or is replaced drops its selection and hides the
            // plus button, so the button never sits on a different player.
            if (selected == this && (player == null || player.Id != PlayerId))
                Deselect(true);
            
            if (player == null)
            {
                _playerId = -1;
                _name = string.Empty;
                _nameOrDefault = string.Empty;
                
                // Position is overridePos when it is above zero, else the index plus one; e.g.
                // overridePos 57 gives "57. ", while the default -1 with index 4 gives "5. ".
                text.text = string.Format(template, overridePos > 0 ? overridePos : (_index + 1), string.Empty);
                
                _levelImage.gameObject.SetActive(false);
            }
            else
            {
                _playerId = player.Id;
                _name = player.LeaderboardName;
                _nameOrDefault = player.NameOrDefault;
                text.text = string.Format(template, overridePos > 0 ? overridePos : (_index + 1), Name);

                Level = player.Level;
            }

            if (player != null && player.IsMe)
                text.color = Config.MY_NICK_COLOR;
            else if (player != null && FriendsHolder.IsFriend(player.Id))
                text.color = Config.FRIEND_NICK_COLOR;
            else
                text.color = Config.NORMAL_NICK_COLOR;
        }

        public void OnPointerClick(PointerEventData pointer)
        {
            // Empty rows, the row already selected, friends and the local player cannot be
            // selected.
            if (PlayerId <= 0 || selected == this)
                return;

            if (FriendsHolder.IsFriend(PlayerId) || GameBoard.PlayerId == PlayerId)
                return;

            // Kills any running tween on the plus button, including a hide whose completion would
            // switch it off, before moving it to this row's marker.
            _plusButton.DOKill();
            _plusButton.transform.position = buttonMarker.transform.position;

            // When another row was selected the button is already visible, so it only jumps here
            // and the old row shrinks without hiding it; otherwise it pops in from zero scale
            // after a 0.2 second delay.
            if (selected != null)
            {
                selected.Deselect(false);
            }
            else
            {
                _plusButton.transform.localScale = Vector3.zero;
                _plusButton.gameObject.SetActive(true);
                _plusButton.DOScale(Vector3.one, 0.2f).SetDelay(0.2f).SetEase(Ease.OutBack);
            }
            
            selected = this;
            transform.DOScale(Vector3.one * 1.1f, 0.2f).SetDelay(0.1f).SetEase(Ease.OutBack);

            // Auto-deselect after three seconds; the handle lets Deselect cancel it if the
            // selection ends sooner.
            _deselectRoutine = StartCoroutine(DeselectSelf());

        }

        IEnumerator DeselectSelf()
        {
            yield return new WaitForSeconds(3f);
            // Skips the deselect if the selection has already moved to another row.
            if (selected == this)
                Deselect(true);
        }

        public void Deselect(bool animateButton)
        {
            if (_deselectRoutine != null)
            {
                StopCoroutine(_deselectRoutine);
                _deselectRoutine = null;
            }
            // Kills the selection grow so it cannot finish after the shrink starts.
            transform.DOKill();
            transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.InBack);
            if (animateButton)
                _plusButton.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InBack).OnComplete(() => _plusButton.gameObject.SetActive(false));
            selected = null;
        }
        
        public void SetIndex(int index)
        {
            _index = index;
            // Even indexes show the background, giving alternating stripes: index 0 and 2 shaded,
            // 1 and 3 plain.
            _bgImage.gameObject.SetActive(_index % 2 == 0);
        }
    }
}
