/*
 * Shop tile for one boost type, sold either for coins or, when IsPremium, as a store purchase for
 * a week. Bind ties it to the window's canvas and wallet: the coin balance enables the buy button,
 * and while the boost is active the account info swaps the buy button for an info button with the
 * time left. Server entries arriving through DataUpdated set the coin price and the amount or
 * percent that the localized description shows.
 */
using System;
using System.Collections.Generic;
using Network;
using Red;
using UI.Core;
using UI.Windows.ShopWindow.Shop;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UniRx;

namespace UI.Windows.ShopWindow.Shop
{
	public class BoostShopItem : ShopItem
	{
		public BoostType boostType = BoostType.Mass;
		public Text description;
		
		public GameObject infoButton;

		[FormerlySerializedAs("timeText")] [SerializeField] private Text _timeText;

		private int _amount = 0;
		private int _percent = 0;

		private IReadOnlyReactiveProperty<int> _secondsLeft;
		private IReadOnlyReactiveProperty<bool> _boostActive;

		protected void Awake()
		{
			RefreshTranslation();
		}

		private void RefreshTranslation()
		{
			try
			{
				// Premium tiles show the store price string instead of a coin price; a null price
				// leaves the current text.
				if(IsPremium)
				{
					string price = PurchaseManager.Instance.GetBoostPrice(boostType);
					if (price != null)
						PriceText.text = price;
				}

				// Example: a premium Mass tile looks up "@Shop_MassBoostWeek", a coin Union tile
				// "@Shop_UnionBoost".
				string key = "@Shop_" + boostType.ToString() + "Boost";
				if (IsPremium)
					key += "Week";

				var translation = Legacy_TranslationManager.GetTranslation(key);
				switch (boostType)
				{
					// _amount and _percent are 0 until DataUpdated runs and builds the text again.
					case BoostType.Mass: description.text = string.Format(translation, _amount); break;
					case BoostType.Union: description.text = string.Format(translation, _percent); break;
					case BoostType.ShowMass: description.text = translation; break;
				}
			}
			catch (Exception e)
			{
				// Any failure, such as a translation whose placeholders do not match, is logged
				// and leaves the texts as they were.
				Debug.LogError("Error: " + e.Message);
			}
		}
		
		public void Click()
		{
			// Coin purchase goes straight to the server; the analytics event records the Price
			// held at click time.
			NetworkManager.Instance.SendPacket(new RequestBuy(boostType));

			Analytics.CustomEvent("spendCoins", new Dictionary<string, object> { {"amount", Price}, {"good", boostType + "Boost"} });
		}

	    public void ClickWeek()
	    {
	        // Premium purchase goes through the store via PurchaseManager.
	        PurchaseManager.Instance.BuyBoost(boostType, delegate(PurchaseManager.PurchaseResult success)
			{
				if (success == PurchaseManager.PurchaseResult.Success)
				{
				}
			});
	    }
	    
	    protected override void Bind(RContainer context)
	    {            
		    var canvas = context.Resolve<CUICanvas>();
		    // Re-running on every canvas opening picks up store prices and translations that were
		    // not ready at Awake.
		    canvas.OnOpening.Subscribe(_ => RefreshTranslation());
		    
		    var wallet = context.Resolve<CShopWallet>();
		    // Price is read whenever Coins emits; for example, coins 50 and Price 40 make the
		    // button interactable, while premium tiles always are.
		    wallet.Coins.Select(a => IsPremium || a >= Price).ToReactiveCommand().BindTo(BuyButton);

		    // Seconds remaining for this tile's boost; any other type yields -1.
		    _secondsLeft = wallet.AccountInfo.Select(a =>
		    {
			    switch (boostType)
			    {
				    case BoostType.Mass: return a.GetMassBoostSecondsLeft();
				    case BoostType.Union: return a.GetUnionBoostSecondsLeft();
				    case BoostType.ShowMass: return a.GetShowMassSecondsLeft();
				    default: return -1;
			    }
		    }).ToReactiveProperty();
		    
		    _boostActive = wallet.AccountInfo.Select(a =>
		    {
			    switch (boostType)
			    {
				    case BoostType.Mass: return a.isMassBoost();
				    case BoostType.Union: return a.isUnionBoost();
				    case BoostType.ShowMass: return a.isShowMass();
				    default: return false;
			    }
		    }).ToReactiveProperty();
		    
		    // Both values come from the same account info, so each update redraws the buttons once
		    // both have emitted; the timer text is written only while the boost is active.
		    _boostActive.CombineLatest(_secondsLeft, ((active, seconds) => (active, seconds))).Subscribe(state =>
		    {
			    var (active, seconds) = state;
			    
			    BuyButton.gameObject.SetActive(!active);
			    infoButton.SetActive(active);

			    if(active)
				    _timeText.text = TimeUtils.ConvertSecondsToString(seconds);
		    });
	    }

	    protected override void DataUpdated(Network.Models.ShopEntry entry)
	    {
		    // Premium tiles keep the store price set in RefreshTranslation.
		    if (!IsPremium)
		    {
			    Price = entry.price;
			    PriceText.text = entry.price.ToString();
		    }
			
		    _amount = entry.amount;
		    _percent = entry.percent;
		    // Rebuilds the description so the new amount or percent replaces the zeros used before
		    // the first entry.
		    RefreshTranslation();
	    }
	}
}
