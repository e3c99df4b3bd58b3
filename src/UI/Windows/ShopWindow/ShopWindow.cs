/*
 * Presenter for the shop window. Awake registers the window, canvas, wallet and shelf contracts in
 * a container owned by this window; Start hands that container to the skins panel, the tab manager
 * and every shop item, inactive ones included, and then replays each catalogue entry on the shelf
 * stream so that items subscribing after the data arrived still receive it.
 */
using System;
using Network;
using Red;
using Sirenix.OdinInspector;
using UI.Core;
using UniRx;
using UnityEngine;

namespace UI.Windows.ShopWindow
{
	public class ShopWindow : MonoBehaviour, IPresenter
	{
		public Type ContractType => typeof(CShopWindow);
		
		[SerializeField, Required, FoldoutGroup("Components")] private SkinsShopPanel _skinsPanel;
		[SerializeField, Required, FoldoutGroup("Components")] private ShopTabManager _tabManager;
		
		private readonly RContainer _windowContainer = new RContainer();
		private readonly CompositeDisposable _dispose = new CompositeDisposable();
		private CShopWindow _contract;
		private CUICanvas _canvasContract;
		
		private Shop.ShopItem[] _shopItems;

		private void Awake()
		{
			Bind();
		}

		private void Bind()
		{
			_contract = this.GetOrCreate<CShopWindow>().AddTo(_dispose);
			_windowContainer.Register(_contract).AddTo(_dispose);
			_windowContainer.Register(this.GetOrCreate<CUICanvas>());

			_windowContainer.Register(this.GetOrCreate<CShopWallet>());
			_windowContainer.Register(this.GetOrCreate<CShopShelf>());
		}

		private void Start()
		{
			// Passing true also collects tiles on pages that are currently hidden.
			_shopItems = GetComponentsInChildren<Shop.ShopItem>(true);

			// Pins the window to its anchor.
			GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

			_skinsPanel.StartConstruct(_windowContainer);
			_tabManager.StartConstruct(_windowContainer);

			// Items must subscribe before the replay below, or they would miss the entries already
			// in Data.
			foreach (var shopItem in _shopItems)
			{
				shopItem.StartConstruct(_windowContainer);
			}

			var shelf = this.GetOrCreate<CShopShelf>();
			foreach (var item in shelf.Data)
			{
				shelf.Stream.OnNext(item.Value);
			}
		}

		public void Close() {
			_contract.Close();
		}

		private void OnDestroy()
		{
			// Disposes whatever was added to _dispose when the window is destroyed.
			_dispose.Clear();
		}
	}
}
