/*
 * Shop tile selling one mass skin for coins: it shows how many of that skin the account holds and
 * enables buying only while coins cover Price and that count is below Config.MASS_SKIN_LIMIT.
 */
using System.Collections.Generic;
using Battle.Skins;
using Network;
using Network.Models;
using Red;
using UI.Core;
using UI.Windows.ShopWindow.Shop;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UniRx;

namespace UI.Windows.ShopWindow.Shop
{
	public class SkinShopItem : ShopItem
	{
		public MassSkin skin;
		public Text countText;
		public Text currentCountText;

		private IReadOnlyReactiveProperty<int> _smileCount;
		
		/// <summary>
		/// Starts at -1 so the first count, even 0, is written to the label.
		/// </summary>
		private int _currentCount = -1;
		private int _coinsLeft = 0;
		
		public void Click()
		{
			// Uses the last balance seen from the wallet; clicks below Price send nothing.
			if (_coinsLeft < Price) return;
			
			NetworkManager.Instance.SendPacket(new RequestBuy(skin));
			Analytics.CustomEvent("spendCoins", new Dictionary<string, object>{{"amount", Price}, {"good", "massSkin_" + skin}});
		}
		
		protected override void Bind(RContainer context)
		{
			var wallet = context.Resolve<CShopWallet>();

			_smileCount = wallet.AccountInfo.Select(a => a.GetSmileCount(skin)).ToReactiveProperty();
			
			_smileCount.Subscribe(c =>
			{
				// Skips repeated counts so the label is only rewritten on a change.
				if (c == _currentCount) return;
				_currentCount = c;
				currentCountText.text = c.ToString();
			});
			
			wallet.Coins.Subscribe((left => _coinsLeft = left));

			// Example: with Price 100, coins 120 and a count below the limit enable the button;
			// reaching the limit disables it whatever the balance.
			wallet.Coins.CombineLatest(_smileCount, ((coins, smiles) => coins >= Price && smiles < Config.MASS_SKIN_LIMIT)).ToReactiveCommand().BindTo(BuyButton);
		}

		protected override void DataUpdated(Network.Models.ShopEntry entry)
		{
			Price = entry.price;
			PriceText.text = entry.price.ToString();
			countText.text = "x" + entry.amount;
		}
	}
}
