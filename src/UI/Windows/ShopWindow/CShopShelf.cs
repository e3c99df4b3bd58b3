/*
 * Publishes the shop catalogue from the network-side CShopInfo: Data shares its dictionary, and
 * each entry pushed on its InputStream is re-emitted on Stream, where shop items filter it.
 */
using System;
using Network;
using Network.Models;
using Red;
using UniRx;

namespace UI.Windows.ShopWindow
{
	public class CShopShelf : RContract<CShopShelf>
	{
		[Internal] public IReadOnlyReactiveDictionary<int, ShopEntry> Data;
		[Internal] public readonly Subject<ShopEntry> Stream = new Subject<ShopEntry>();

		protected override void Initialize()
		{
			var nm = App.Network.ResolveAsync<CNetworkManager>();
			var info = App.Network.Resolve<CShopInfo>();

			info.InputStream.Subscribe(item => { Stream.OnNext(item); });

			Data = info.Data;
		}
	}
}
