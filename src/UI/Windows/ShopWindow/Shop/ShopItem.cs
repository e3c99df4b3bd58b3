/*
 * Base for shop tiles. StartConstruct first lets the subclass bind to the window container, then
 * subscribes it to the shelf stream, and Filter passes on only entries whose good type and id
 * match this tile.
 */
using System;
using Network;
using Red;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.Windows.ShopWindow.Shop
{
	public abstract class ShopItem : MonoBehaviour
	{
		[FormerlySerializedAs("buyButton")] [SerializeField] protected Button BuyButton;
		[FormerlySerializedAs("priceText")] [SerializeField] protected Text PriceText;
		[FormerlySerializedAs("price")] [SerializeField] protected int Price;

		[FormerlySerializedAs("premium")] [SerializeField] protected bool IsPremium = false;
		
		protected abstract void Bind(RContainer context);
		protected abstract void DataUpdated(Network.Models.ShopEntry entry);

		public void StartConstruct(RContainer context)
		{
			// Bind runs before the subscription so that subclass state such as Price and wallet
			// bindings exists when the first entry arrives.
			Bind(context);
			
			var shelf = context.Resolve<CShopShelf>();
			shelf.Stream.Where(Filter).Subscribe(DataUpdated);
		}

		/// <summary>
		/// Example: a Boost entry with goodId 1 reaches only a BoostShopItem whose boostType casts
		/// to 1; Skin entries are rejected for every tile, Smile entries go to SkinShopItem by its
		/// skin, and unlisted types return false.
		/// </summary>
		private bool Filter(Network.Models.ShopEntry entry)
		{
			switch (entry.goodType)
			{
				case GoodType.CoinsVideo:
					if (this is VideoShopItem && entry.goodId == 0) return true;
					break;
				case GoodType.Boost:
					if (this is BoostShopItem && (int)((BoostShopItem) this).boostType == entry.goodId) return true;
					break;
				case GoodType.Skin: return false;
				case GoodType.Smile:
					if (this is SkinShopItem && (int)((SkinShopItem) this).skin == entry.goodId) return true;
					break;
				case GoodType.Coins:
					if (this is CoinsShopItem && (int)((CoinsShopItem) this).type == entry.goodId) return true;
					break;
			}

			return false;
		}
	}
}
