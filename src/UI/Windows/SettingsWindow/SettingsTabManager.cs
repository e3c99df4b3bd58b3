/*
 * Shows whichever of three pages matches the window contract's Tab value. StartConstruct activates
 * only the main page and resolves the contract. It then re-enables the component so OnEnable
 * subscribes to Tab, and OnDisable drops that subscription. SelectTab writes the chosen tab's type
 * into the contract, and the subscription swaps the pages.
 */
using Managers;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;

namespace UI.Windows.SettingsWindow
{
	public class SettingsTabManager : TabManager
	{
		public GameObject MainPage;
		public GameObject AboutPage;
		public GameObject AccountPage;

		private GameObject activePage;

		private readonly CompositeDisposable _disposable = new CompositeDisposable();

		private CSettingsWindow _contract;

		private void OnEnable()
		{
			// Before StartConstruct the contract is unresolved, so an early OnEnable subscribes to
			// nothing.
			if (_contract == null) return;

			_contract.Tab
				.Subscribe(TabSelected)
				.AddTo(_disposable);
		}

		public void StartConstruct(Red.RContainer context)
		{
			// Setting enabled to true on a component that is already enabled does not call
			// OnEnable again. Switching it off first guarantees OnEnable runs once the contract
			// exists.
			enabled = false;

			activePage = MainPage;

			MainPage.SetActive(true);
			AboutPage.SetActive(false);
			AccountPage.SetActive(false);

			_contract = context.Resolve<CSettingsWindow>();

			enabled = true;
		}

		private void OnDisable()
		{
			_disposable.Clear();
		}

		public override void SelectTab(Tab tab)
		{
			base.SelectTab(tab);

			// The `as` cast yields null for a tab that is not a SettingsTab, so every tab given to
			// this manager is expected to be one.
			_contract.Tab.Value = (tab as SettingsTab).Type;
		}

		private void TabSelected(SettingsTabType type)
		{
			if (activePage != null) activePage.SetActive(false);

			// If a type matches none of the cases, activePage keeps its previous page, and that
			// page is reactivated below.
			switch (type)
			{
				case SettingsTabType.About:
					activePage = AboutPage;
					break;
				case SettingsTabType.Main:
					activePage = MainPage;
					break;
				case SettingsTabType.Account:
					activePage = AccountPage;
					break;
			}

			activePage.SetActive(true);
		}
	}
}
