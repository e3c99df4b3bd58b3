/*
 * Shop tile for a coin pack bought with real money: its price string comes from PurchaseManager by
 * pack type, refreshed on Awake and on each canvas opening, while server entries only set the coin
 * count label.
 */
using Network;
using Red;
using UI.Core;
using UI.Windows.ShopWindow.Shop;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace UI.Windows.ShopWindow.Shop
{
	public class CoinsShopItem : ShopItem
	{
		public Text coinsCountText;
		public CoinsShopType type;

		protected void Awake()
		{
			RefreshPrice();
		}
		
		public void Click()
		{
			PurchaseManager.Instance.BuyCoins(type, delegate(PurchaseManager.PurchaseResult success) {
				if (success == PurchaseManager.PurchaseResult.Success) {
				}
			});
		}

		protected override void Bind(RContainer context)
		{
			// Interactable regardless of the coin balance, since this purchase is paid through the
			// store.
			BuyButton.interactable = true;
			
			var canvas = context.Resolve<CUICanvas>();
			canvas.OnOpening.Subscribe(_ => RefreshPrice());
		}

		protected override void DataUpdated(Network.Models.ShopEntry entry)
		{
			// Example: an entry with amount 500 shows "x500".
			coinsCountText.text = "x" + entry.amount;
		}
		
		private void RefreshPrice()
		{
			var price = PurchaseManager.Instance.GetCoinsPrice(type);
			if (PriceText != null) PriceText.text = price;
		}
	}
}
