/*
 * Drives the clan page. On enable it shows either the player's clan or the create-clan prompt, and
 * it rebuilds the clan view from the shared MyClanInfo state whenever a clan-info event arrives.
 * User actions only send request packets, and page changes come from the incoming event handlers.
 */
using System;
using System.Collections.Generic;
using ExEvent;
using ExEvent.PacketsEvents;
using UI.Windows.Popups;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using utils;

namespace UI.Windows
{
	public class ClanPageUI : EventBehaviour
	{
		[SerializeField]
		private ClanWindowEntry _clanMemberTemplate;

		[SerializeField]
		private Transform _clanMembersRoot;

		public GameObject MyClanPage;

		public GameObject CreateClanPage;

		public GameObject CreateFormPage;

		public Text clanShortName;

		public Text clanLongName;

		public Text description;

		public InputField descriptionInput;

		public Text place;

		public Text rating;

		public Text members;

		public GameObject DissolveButton;

		public GameObject LeaveButton;

		public GameObject DissolveInfo;

		public Text DissolveText;

		public GameObject DissolveCancel;

		public InputField InputName;

		public InputField InputTag;

		public InputField InputDesc;

		/// <summary>
		/// Rows built by the last rebuild; the list owns them so that the next rebuild or a member
		/// removal can destroy them.
		/// </summary>
		private readonly List<ClanWindowEntry> _clanMemberEntries = new List<ClanWindowEntry>();

		/// <summary>
		/// Input field colors as set in the editor, captured in Awake so that error highlights can
		/// be reset.
		/// </summary>
		private ColorBlock _normalColors;

		private UI.Windows.Popups.CCommonPopup _popup;

		protected override async void Awake()
		{
			base.Awake();
			_normalColors = InputTag.colors;
			_clanMemberTemplate.gameObject.SetActive(false);
			_popup = await App.UI.ResolveWindow<UI.Windows.Popups.CCommonPopup>();
		}

		private void OnEnable()
		{
			// Hides the form pages first, so that only the page chosen below is visible when the
			// component is re-enabled.
			CreateFormPage.SetActive(false);
			CreateClanPage.SetActive(false);
			if (MyClanInfo.haveClan)
			{
				CreateClanPage.SetActive(false);
				MyClanPage.SetActive(true);
				RefreshClanInfo();
			}
			else
			{
				MyClanPage.SetActive(false);
				CreateClanPage.SetActive(true);
			}
		}

		private void RefreshClanInfo()
		{
			List<ClanEntry> clanMembers = MyClanInfo.members;
			// Sorts the shared member list in place, highest exp first: exp 500 and 1200 end up as
			// 1200, 500, the order the rows are built in below.
			clanMembers.Sort((ClanEntry p1, ClanEntry p2) => p2.exp.CompareTo(p1.exp));
			clanLongName.text = MyClanInfo.longName;
			clanShortName.text = MyClanInfo.shortName;
			description.text = MyClanInfo.description;
			place.text = MyClanInfo.place.ToString();
			rating.text = NumberUtils.FormatBigExp(MyClanInfo.power);
			members.text = clanMembers.Count + "/" + MyClanInfo.maxMembers;
			// Everyone but the leader may leave; the leader gets the dissolve controls instead.
			LeaveButton.SetActive(GameBoard.PlayerId != MyClanInfo.leaderId);
			// A positive dissolveTime means a dissolve is pending, so the dissolve button hides
			// and a countdown shows, with the cancel button only for the leader.
			if (MyClanInfo.dissolveTime > 0)
			{
				DissolveButton.SetActive(false);
				DissolveInfo.SetActive(true);
				DissolveCancel.SetActive(GameBoard.PlayerId == MyClanInfo.leaderId);
				// Seconds left until the dissolve: dissolveTime 1000 and current GMT 940 give 60.
				// Nothing clamps the value, so a time already past gives a negative count.
				int seconds = (int)(MyClanInfo.dissolveTime - TimeUtils.GetGMTInSec());
				DissolveText.text = Legacy_TranslationManager.GetTranslation("@Clan_DissolveIn") + " " + TimeUtils.ConvertSecondsToString(seconds);
			}
			else
			{
				DissolveButton.SetActive(GameBoard.PlayerId == MyClanInfo.leaderId);
				DissolveInfo.SetActive(false);
			}
			// Destroys every row from the previous refresh before building new ones, so repeated
			// refreshes don't stack duplicates.
			foreach (ClanWindowEntry clanMemberEntry in _clanMemberEntries)
			{
				UnityEngine.Object.Destroy(clanMemberEntry.gameObject);
			}
			_clanMemberEntries.Clear();
			foreach (ClanEntry member in clanMembers)
			{
				ClanWindowEntry clanWindowEntry = UnityEngine.Object.Instantiate(_clanMemberTemplate, _clanMembersRoot);
				_clanMemberEntries.Add(clanWindowEntry);
				clanWindowEntry.gameObject.SetActive(true);
				clanWindowEntry.transform.SetAsLastSibling();
				clanWindowEntry.UpdateData(member, MemberDeletePressed);
			}
		}

		public void CancelDissolve()
		{
			NetworkManager.Instance.SendPacket(new CancelClanDissolve());
		}

		public void ShowCreateForm()
		{
			CreateClanPage.SetActive(false);
			CreateFormPage.SetActive(true);
		}

		public void CreateClan()
		{
			string shortName = InputName.text;
			string tag = InputTag.text;
			string description = InputDesc.text;
			// Sends the three inputs as typed; rejection feedback arrives later through
			// ClanCreateError.
			NetworkManager.Instance.SendPacket(new RequestCreateClan(shortName, tag, description));
		}

		public async void DisbandPress()
		{
			// Only the leader may dissolve; for anyone else the press does nothing and no popup
			// opens.
			if (GameBoard.PlayerId != MyClanInfo.leaderId)
			{
				return;
			}
			UI.Windows.Popups.CommonPopupResult commonPopupResult = await _popup.OpenAndResultAsync(UI.Windows.Popups.CommonPopupSettings.OkCancel(MiriZa.SDK.Localization.TranslationManager.GetTranslation("popup.clandissolve")));
			// The request goes out only when the player confirms with Ok; any other popup result
			// drops it.
			if (commonPopupResult == UI.Windows.Popups.CommonPopupResult.Ok)
			{
				NetworkManager.Instance.SendPacket(new RequestDissolveClan());
			}
		}

		public async void LeavePress()
		{
			UI.Windows.Popups.CommonPopupResult commonPopupResult = await _popup.OpenAndResultAsync(UI.Windows.Popups.CommonPopupSettings.OkCancel(MiriZa.SDK.Localization.TranslationManager.GetTranslation("popup.clanleave")));
			if (commonPopupResult == UI.Windows.Popups.CommonPopupResult.Ok)
			{
				NetworkManager.Instance.SendPacket(new RequestLeaveClan());
			}
		}

		public void OnDescClick()
		{
			// Only the leader can switch the description into edit mode, which seeds the input
			// with the current text.
			if (GameBoard.PlayerId == MyClanInfo.leaderId)
			{
				description.gameObject.SetActive(false);
				descriptionInput.gameObject.SetActive(true);
				descriptionInput.text = description.text;
			}
		}

		public void FinishEdit()
		{
			description.gameObject.SetActive(true);
			descriptionInput.gameObject.SetActive(false);
			description.text = descriptionInput.text;
			NetworkManager.Instance.SendPacket(new RequestEditClan(1, description.text));
		}

		private void MemberDeletePressed(ClanWindowEntry entry)
		{
			// Without an authed connection the press is ignored and the row stays. Otherwise the
			// row is removed locally at once, without waiting for a clan-info update.
			if (NetworkManager.ConnectedAndAuthed())
			{
				NetworkManager.Instance.SendPacket(new RequestRemoveClanMember(entry.PlayerId));
				_clanMemberEntries.Remove(entry);
				UnityEngine.Object.Destroy(entry.gameObject);
			}
		}

		[ExEvent.ExEventHandler(typeof(ClanCreateError), OnlyIfEnabled = true)]
		private void ClanCreateError(ClanCreateError e)
		{
			// Both fields return to their normal colors first, so a highlight from an earlier
			// error doesn't linger.
			InputTag.colors = _normalColors;
			InputName.colors = _normalColors;
			// Error codes 1 and 2 tint the tag field and 3 tints the name field; any other code
			// leaves both at normal colors.
			if (e.Error == 1 || e.Error == 2)
			{
				ColorBlock colors = InputTag.colors;
				colors.normalColor = new Color(1f, 0.5f, 0.5f, 1f);
				InputTag.colors = colors;
			}
			if (e.Error == 3)
			{
				ColorBlock colors = InputName.colors;
				colors.normalColor = new Color(1f, 0.5f, 0.5f, 1f);
				InputName.colors = colors;
			}
		}

		[ExEvent.ExEventHandler(typeof(LeaveClan), OnlyIfEnabled = true)]
		private void ClanDissolved(LeaveClan e)
		{
			// On the LeaveClan event the view falls back to the create-clan prompt and hides the
			// clan page.
			CreateClanPage.SetActive(true);
			CreateFormPage.SetActive(false);
			MyClanPage.SetActive(false);
		}

		[ExEvent.ExEventHandler(typeof(ClanInfoUpdated), OnlyIfEnabled = true)]
		private void ClanInfoUpdated(ClanInfoUpdated e)
		{
			CreateClanPage.SetActive(false);
			CreateFormPage.SetActive(false);
			MyClanPage.SetActive(true);
			RefreshClanInfo();
		}
	}
}
