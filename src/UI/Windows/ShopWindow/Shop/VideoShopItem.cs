/*
 * Shop item that grants coins for watching a video ad, limited by the wallet's count of videos
 * left. After a successful ad, Click sends a RequestBuy for coin videos, or schedules it on the
 * game board for the next connection when offline, and then reports analytics. Bind keeps the buy
 * button and the left-count text in step with the wallet.
 */
using System.Collections.Generic;
using DG.Tweening;
using Red;
using UniRx;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

namespace UI.Windows.ShopWindow.Shop
{
    public class VideoShopItem : ShopItem
    {
        public Text leftText;
        public Text coinsRewardText;
        public int coinsReward;

        private int _videosLeft;

        public void Click() =>
            VideoAdsManager.ShowAds(success =>
            {
                if (success)
                {
                    INetOutPacket packet = new RequestBuy(GoodType.CoinsVideo);
                    if (!NetworkManager.ConnectedAndAuthed())
                    {
                        Debug.Log("Not connected!!");
                        GameBoard.Instance.ScheduleOnConnect(packet);
                    }
                    else
                        NetworkManager.Instance.SendPacket(packet);

                    Analytics.Transaction("coins", 0.01m, "USD");
                    // _videosLeft is the count before this purchase, so one is taken off; e.g. 3
                    // left reports "Left_2".
                    Analytics.CustomEvent("buyCoinsVideo",
                        new Dictionary<string, object> { ["dailyLeftString"] = "Left_" + (_videosLeft - 1) });
                }
            });
        
        protected override void Bind(RContainer context)
        {
            var wallet = context.Resolve<CShopWallet>();
            // The buy button stays enabled while videos are left and turns off at zero.
            wallet
                .VideosLeft
                .Select(a => a > 0)
                .ToReactiveCommand(true)
                .BindTo(BuyButton);

            wallet
                .VideosLeft
                .Subscribe(left =>
                {
                    // Cached for the analytics label sent from Click.
                    _videosLeft = left;
                    if (leftText != null)
                    {
                        leftText.text = string.Format(Legacy_TranslationManager.GetTranslation("@Shop_VideoLeft"), left);
                    }
                });
        }

        /// <summary>
        /// Shows the entry amount after an "x"; e.g. 50 becomes "x50".
        /// </summary>
        protected override void DataUpdated(Network.Models.ShopEntry entry) =>
            coinsRewardText.text = "x" + entry.amount;
    }
}
