/*
 * Derives the player's coin balance and remaining videos from the account info, which is resolved
 * asynchronously on the network container.
 */
using Network.Models;
using Red;
using UniRx;

namespace UI.Windows.ShopWindow
{
	public class CShopWallet : RContract<CShopWallet>
	{
		[Internal] public IReadOnlyReactiveProperty<AccountInfo> AccountInfo;
		[Internal] public IReadOnlyReactiveProperty<int> Coins;
		[Internal] public IReadOnlyReactiveProperty<int> VideosLeft;

		protected override void Initialize()
		{
			// All three properties stay null until ResolveAsync emits, so anything reading Coins
			// or AccountInfo needs that to have happened first.
			App.Network.ResolveAsync<CAccountInfo>().Subscribe(contract =>
			{
				AccountInfo = contract.Data.ToReactiveProperty();
				Coins = AccountInfo.Select(a => a.coins).ToReadOnlyReactiveProperty();
				VideosLeft = AccountInfo.Select(a => a.videosLeft).ToReadOnlyReactiveProperty();
			});
		}
	}
}
