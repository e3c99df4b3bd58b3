/*
 * Shows one clan member row and removes it only after two presses. The first press shakes the
 * delete button for about 2.5 seconds, and a second press during that shake calls the delete
 * callback. A static field tracks the row that is shaking, so starting a shake on one row stops
 * any other.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows
{
	public class ClanWindowEntry : MonoBehaviour
	{
		[SerializeField]
		private Button _deleteButton;

		[SerializeField]
		private TextMeshProUGUI _levelText;

		[SerializeField]
		private Image _levelImage;

		[SerializeField]
		private Image _crownImage;

		[SerializeField]
		private TextMeshProUGUI _lastOnlineText;

		[SerializeField]
		private Text _nickText;

		private Action<ClanWindowEntry> _deleteCallback;

		private int _level = 1;

		/// <summary>
		/// Shared by all rows; holds the row whose shake is running, or null when none is.
		/// </summary>
		private static ClanWindowEntry _deleting = null;

		public string Name { get; private set; }

		public int PlayerId { get; private set; }

		public int Level
		{
			get
			{
				return _level;
			}
			set
			{
				_level = value;
				_levelImage.gameObject.SetActive(true);
				_levelImage.color = ColorUtils.GetPlayerLevelColor(value);
				_levelText.text = value.ToString();
			}
		}

		public enum EntryType
		{
			Leader,
			LeaderMe,
			SoClan
		}

		private void Start()
		{
			_deleteButton.onClick.AddListener(Delete);
		}

		public void UpdateData(ClanEntry entry, Action<ClanWindowEntry> deleteCallback)
		{
			_deleteCallback = deleteCallback;
			PlayerId = entry.playerId;
			Name = entry.nick;
			_nickText.text = Name;
			if (entry.playerId == GameBoard.PlayerId)
			{
				_nickText.color = Config.MY_NICK_COLOR;
			}
			else if (entry.online)
			{
				_nickText.color = Color.black;
			}
			else
			{
				_nickText.color = Config.CLAN_OFFLINE_NICK;
			}
			Level = entry.level;
			// The delete button appears only for the leader, and never on the leader's own row.
			_deleteButton.gameObject.SetActive(MyClanInfo.leaderId == GameBoard.PlayerId && GameBoard.PlayerId != entry.playerId);
			_crownImage.gameObject.SetActive(entry.isLeader);
			// A negative lastSeenOnline value displays as zero.
			_lastOnlineText.text = TimeUtils.ConvertSecondsToString(Mathf.Max(0, entry.lastSeenOnline));
		}

		private void Delete()
		{
			if (_deleting == this)
			{
				_deleteCallback(this);
			}
			else
			{
				if (_deleting != null)
				{
					// Stop leaves _deleting unchanged, but Shake sets it to this row before its
					// first yield, because StartCoroutine runs the coroutine synchronously up to
					// that point.
					_deleting.Stop();
				}
				StartCoroutine(Shake());
			}
		}

		private void Stop()
		{
			_deleteButton.transform.DOKill();
			StopAllCoroutines();
			_deleteButton.transform.rotation = Quaternion.identity;
		}

		private IEnumerator Shake()
		{
			_deleting = this;
			// Four swings each way, at 0.31 s per half, give 4 × 0.62 = 2.48 s to confirm before
			// _deleting resets.
			for (int i = 0; i < 4; i++)
			{
				_deleteButton.transform.DORotate(new Vector3(0f, 0f, -30f), 0.3f);
				yield return new WaitForSeconds(0.31f);
				_deleteButton.transform.DORotate(new Vector3(0f, 0f, 30f), 0.3f);
				yield return new WaitForSeconds(0.31f);
			}
			_deleteButton.transform.rotation = Quaternion.identity;
			_deleting = null;
		}
	}
}
