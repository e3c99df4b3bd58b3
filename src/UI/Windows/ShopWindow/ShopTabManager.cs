/*
 * Shows one of four shop pages, driven by the window contract's Tab property: selecting a tab
 * writes its type into Tab, and the subscription hides the previous page and shows the matching
 * one.
 */
using System;
using Red;
using UI.Windows.ShopWindow;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows.ShopWindow
{
	public class ShopTabManager : TabManager
	{
		public GameObject SkinsPage;
		public GameObject SmilesPage;
		public GameObject BoostsPage;
		public GameObject CoinsPage;
		
		private CShopWindow _contract;
		private GameObject _activePage;

		public void StartConstruct(RContainer context)
		{
			// The component is disabled while wiring; subscribing to the ReactiveProperty emits
			// its current value at once, so TabSelected runs during construction.
			enabled = false;
			_activePage = SkinsPage;

			_activePage = SkinsPage;
			SkinsPage.SetActive(true);
			SmilesPage.SetActive(false);
			BoostsPage.SetActive(false);
			CoinsPage.SetActive(false);
			
			_contract = context.Resolve<CShopWindow>();
			_contract.Tab.Subscribe(TabSelected);
			enabled = true;
		}
		
		public override void SelectTab(Tab tab) {
			base.SelectTab(tab);
			// Expects a ShopTab and requires StartConstruct to have set _contract; the write
			// reaches TabSelected through the subscription.
			_contract.Tab.Value = (tab as ShopTab).Type;
		}
		
		private void TabSelected(ShopTab.ShopTabType type)
		{
			// Skipped when no page is active yet.
			if (_activePage != null)
				_activePage.SetActive(false);
			
			switch (type)
			{
				case ShopTab.ShopTabType.Skins:
					_activePage = SkinsPage;
					break;
				case ShopTab.ShopTabType.Smiles:
					_activePage = SmilesPage;
					break;
				case ShopTab.ShopTabType.Boosts:
					_activePage = BoostsPage;
					break;
				case ShopTab.ShopTabType.Coins:
					_activePage = CoinsPage;
					break;
			}
			
			_activePage.SetActive(true);
		}
	}
}
