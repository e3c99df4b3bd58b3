/*
 * Window contract for the shop: it creates the shelf and wallet sub-contracts and closes the
 * window once the resolved network manager reports a disconnect, while Tab holds the selected shop
 * tab, starting on Skins.
 */
using System;
using UniRx;
using UniRx.Async;
using Network;
using UI.Core;
using Red;

namespace UI.Windows.ShopWindow
{
	public class CShopWindow : WindowContract<CShopWindow, Unit, int>
	{
		private void _onDisconnect(DisconnectReason _) {
			Close();
		}
		
		[Internal] public readonly ReactiveProperty<ShopTab.ShopTabType> Tab = new ReactiveProperty<ShopTab.ShopTabType>(ShopTab.ShopTabType.Skins);
		
		protected override async UniTask InitializeWindow()
		{
			GetSub<CShopShelf>();
			GetSub<CShopWallet>();
			
			var nm = await App.Network.ResolveAsync<CNetworkManager>();
			nm.OnDisconnected.Subscribe(_ => Close());
		}
	}
}
