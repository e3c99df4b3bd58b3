/*
 * Skin and background picker of the shop. Awake indexes child SkinSettings by skin id and
 * BackSettings by back type; StartConstruct then binds to the app-wide CSkinsManager and
 * CBackgroundManager. Clicks only ask the managers to select, and their Current and Selected
 * streams move the selection frames. Refresh redraws every lock overlay and the unlock-all label,
 * while single replacements in the skins dictionary update one cell when the canvas is open.
 */
using System;
using System.Collections.Generic;
using Battle.Skins;
using Managers;
using Red;
using Sirenix.OdinInspector;
using TMPro;
using UI.Core;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UniRx;

namespace UI.Windows.ShopWindow {
	public class SkinsShopPanel : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _buyButtonText;
		[SerializeField, Required] private Image _selectFrame;
		[SerializeField, Required] private Image _backSelectFrame;
		[SerializeField, Required] private Button _buyButton;

		private SkinSettings _currentSkin = null;
		private CSkinsManager _contract;
		private readonly Dictionary<int, SkinSettings> _skinsCached = new Dictionary<int, SkinSettings> ();
		private readonly Dictionary<Back, BackSettings> _backsCached = new Dictionary<Back, BackSettings> ();
		private CUICanvas _canvas;
		private CBackgroundManager _bgcontract;
		private readonly CompositeDisposable _dispose = new CompositeDisposable();

		private void Awake()
		{
			_buyButton.onClick.AddListener(UnlockAllSkins);

			var skinSettings = GetComponentsInChildren<SkinSettings>();
			foreach (var settings in skinSettings)
			{
				// Dictionary.Add throws if two children share a skin id.
				_skinsCached.Add((int) settings.Resource.Skin, settings);
				settings.OnClick += TrySelectSkin;
			}

			var backSettings = GetComponentsInChildren<BackSettings>();
			foreach (var settings in backSettings)
			{
				_backsCached.Add(settings.backType, settings);
				// The handler reads _bgcontract at click time, so it only works after
				// StartConstruct.
				settings.OnClick += (Back type) => _bgcontract.Select.Execute(type);
			}

			// Requires a child for skin id 0; the indexer throws otherwise.
			_currentSkin = _skinsCached[0];
		}

		public void StartConstruct(RContainer context)
		{
			// Skins and backgrounds come from the common container, not the window context.
			_contract = App.Common.Resolve<CSkinsManager>();
			_bgcontract = App.Common.Resolve<CBackgroundManager>();
			_contract.Current.Subscribe(SkinSelected).AddTo(_dispose);
			_contract.IsUnlimitedSkins.Subscribe(bought => _buyButton.gameObject.SetActive(!bought)).AddTo(_dispose);
			
			_canvas = context.Resolve<CUICanvas>();
			_canvas.OnOpening.Subscribe((_) => Refresh());
			// Replacements are ignored unless the canvas is open; Refresh on the next opening
			// redraws those cells.
			_contract.Skins.ObserveReplace().Where((e) => _canvas.State.Value == CanvasStage.Opened).Subscribe((e) => RefreshItem(e.Key, e.NewValue)).AddTo(_dispose);
			_bgcontract.Selected.Subscribe(back =>
			{
				// Backs without a cell in this panel leave the frame where it is.
				if(!_backsCached.ContainsKey(back)) return;
				_backSelectFrame.transform.SetParent(_backsCached[back].transform);
				_backSelectFrame.transform.localPosition = Vector3.zero;
				_backSelectFrame.transform.localScale =  Vector3.one;
			}).AddTo(_dispose);
		}

		private void OnDestroy()
		{
			_dispose.Clear();
		}

		private void OnEnable()
		{
			Refresh();
		}

		private void Refresh()
		{
			// OnEnable can call this before StartConstruct; it returns until _contract is set.
			if (_contract == null) return;

			if (!_contract.IsUnlimitedSkins.Value)
			{
				_buyButtonText.text = Legacy_TranslationManager.GetTranslation("@Skins_BuyAll");
				if (PurchaseManager.Instance != null) {
					string price = PurchaseManager.Instance.GetUnlimPrice();
					if (price != null)
						_buyButtonText.text += " " + price;
				}
			}

			foreach (var skinSettings in _skinsCached.Values)
			{
				// Looks up each cached cell's id in Skins, so the manager needs an entry for every
				// cell.
				var skin = _contract.Skins[(int) skinSettings.Resource.Skin];	
				skinSettings.LockImage.gameObject.SetActive(!skin.IsUnlimited);
				skinSettings.LockImage.fillAmount = skin.LockPercent;
				// LockPercent drives both the fill and the fade over 0.4 seconds, with the fade
				// ignoring time scale.
				skinSettings.LockImage.CrossFadeAlpha(skin.LockPercent, 0.4f, true);
			}
			
			// Reapplies the selection frame after the redraw.
			SkinSelected(_contract.Current.Value);
		}

		private void RefreshItem(int skinId, SkinInfo info)
		{
			if (!_skinsCached.ContainsKey(skinId)) return;
			var item = _skinsCached[skinId];
			item.LockImage.gameObject.SetActive(!info.IsUnlimited);
			item.LockImage.fillAmount = info.LockPercent;
			item.LockImage.CrossFadeAlpha(info.LockPercent, 0.4f, true);
		}

		private void TrySelectSkin(PlayerSkin skin)
		{
			var settings = _skinsCached[(int) skin];
			// Clicking the cell that is already selected does nothing.
			if (settings == _currentSkin) return;
			
			_contract.Select.Execute(skin);
		}

		private void SkinSelected(PlayerSkin skin)
		{
			// A skin without a cell makes the manager select Default instead; Default is exempt
			// from this check, so a cell for Default must exist.
			if (skin != PlayerSkin.Default && !_skinsCached.ContainsKey((int) skin))
			{
				_contract.Select.Execute(PlayerSkin.Default);
				return;
			}
			
			var settings = _skinsCached[(int) skin];
			if (settings == _currentSkin)
				return;

			// Reparents the frame onto the chosen cell and centres it there.
			_selectFrame.transform.SetParent(settings.SelectableImage.transform);
			_selectFrame.transform.localPosition = Vector3.zero;
			
			_currentSkin = settings;
		}

		private void UnlockAllSkins()
		{
			_contract.UnlockAllSkinsCommand.Execute();
		}
	}
}
