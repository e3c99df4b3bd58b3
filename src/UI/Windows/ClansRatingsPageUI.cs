/*
 * Lists clan ratings. Each enable or type change clears the rows and requests ratings of the
 * selected type, and the ratings event rebuilds the rows from a hidden template.
 */
using System.Collections.Generic;
using ExEvent;
using UnityEngine;
using utils;

namespace UI.Windows
{
	public class ClansRatingsPageUI : EventBehaviour
	{
		[SerializeField]
		private ClanRatingEntry _ratingEntryTemplate;

		[SerializeField]
		private Transform _ratingEntriesRoot;

		[SerializeField]
		private GameObject _selectorFrame;

		[SerializeField]
		private GameObject[] _ratingTypeButtons;

		private ClanRatingsType _typeSelected = ClanRatingsType.WEEKLY;

		private readonly List<ClanRatingEntry> _entries = new List<ClanRatingEntry>();

		private void Start()
		{
			// Hides the template so that only its clones show.
			_ratingEntryTemplate.gameObject.SetActive(false);
		}

		private void OnEnable()
		{
			Clear();
			NetworkManager.Instance.SendPacket(new RequestClanRatings(_typeSelected, GameBoard.accInfo.clanId));
		}

		public void RatingTypeSelected(int type)
		{
			// type indexes _ratingTypeButtons and is cast to ClanRatingsType, so the button order
			// must match the enum values.
			_selectorFrame.transform.localPosition = _ratingTypeButtons[type].transform.localPosition;
			_typeSelected = (ClanRatingsType)type;
			NetworkManager.Instance.SendPacket(new RequestClanRatings(_typeSelected, GameBoard.accInfo.clanId));
			Clear();
		}

		private void Clear()
		{
			foreach (ClanRatingEntry entry in _entries)
			{
				Object.Destroy(entry.gameObject);
			}
			_entries.Clear();
		}

		[ExEvent.ExEventHandler(typeof(ExEvent.PacketsEvents.ClansRatings), OnlyIfEnabled = true)]
		public void OnClanRatingsReceived(ExEvent.PacketsEvents.ClansRatings e)
		{
			Clear();
			// Places count from 1 in the order the packet lists the ratings, so the first entry
			// gets the crown.
			int i = 1;
			foreach (ClanRatingsPacket.ClanRatingStruct rating in e.Ratings)
			{
				ClanRatingEntry clanRatingEntry = Object.Instantiate(_ratingEntryTemplate, _ratingEntriesRoot);
				_entries.Add(clanRatingEntry);
				clanRatingEntry.gameObject.SetActive(true);
				clanRatingEntry.transform.SetAsLastSibling();
				clanRatingEntry.UpdateData(i++, rating);
			}
		}
	}
}
