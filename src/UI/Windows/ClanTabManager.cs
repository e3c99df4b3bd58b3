/*
 * Switches the clan window between its clan and ratings pages, driven by the Tab value of the
 * contract resolved in StartConstruct. Selecting the clan tab for a player who has a clan shows a
 * loading page and requests clan data. The packet hook reveals that page only if the clan tab is
 * still selected. StartConstruct must run before SelectTab, which writes through _contract.
 */
using Network;
using Red;
using UniRx;
using UnityEngine;

namespace UI.Windows
{
  public class ClanTabManager : TabManager
    {
        public GameObject ClanPage;

        public GameObject RatingsPage;

        public GameObject LoadingPage;

        /// <summary>
        /// Page currently shown; each tab switch hides it before replacing it.
        /// </summary>
        private GameObject activePage;

        private CClanWindow _contract;


        public void StartConstruct(RContainer context)
        {
            activePage = ClanPage;
            NetworkManager.Instance.AddPacketHook(typeof(ClanInfoPacket), OnReceiveClanInfo);
            
            _contract = context.Resolve<CClanWindow>();

            // Subscribing to a ReactiveProperty emits its current value at once, so the initial
            // tab is activated here.
            _contract.Tab.Subscribe(TabSelected);;
        }

        private void OnDestroy()
        {
            // Only StartConstruct sets _contract, so the hook is removed only if it was added.
            if (_contract != null && NetworkManager.Instance != null)
                NetworkManager.Instance.RemovePacketHook(typeof(ClanInfoPacket), OnReceiveClanInfo);
        }

        public override void SelectTab(Tab tab)
        {
            base.SelectTab(tab);
            // Writing the tab value reaches TabSelected through the subscription.
            _contract.Tab.Value = (tab as ClanTab).Type;
        }

        private void TabSelected(ClanTab.TabType type)
        {
            switch (type)
            {
                case ClanTab.TabType.Clan:
                    ActivateClanTab();
                    break;
                case ClanTab.TabType.Ratings:
                    ActivateRatingsTab();
                    break;
            }
        }

        private void ActivateClanTab()
        {
            activePage.SetActive(false);
            activePage = ClanPage;
            // The clan page stays hidden behind the loading page until clan info arrives.
            if (GameBoard.accInfo.haveClan)
            {
                LoadingPage.SetActive(true);
                NetworkManager.Instance.SendPacket(new RequestClan(GameBoard.ClanId));
            }
            else
            {
                LoadingPage.SetActive(false);
                activePage.SetActive(true);
            }
        }

        private void ActivateRatingsTab()
        {
            activePage.SetActive(false);
            activePage = RatingsPage;
            activePage.SetActive(true);
            LoadingPage.SetActive(false);
        }

        public void OnReceiveClanInfo(Packet pack)
        {
            if (activePage == null) return;

            // A reply that lands after a switch to ratings is ignored, and the ratings page stays
            // as it is.
            if (_contract.Tab.Value == ClanTab.TabType.Clan)
            {
                LoadingPage.SetActive(false);
                activePage.SetActive(true);
            }
        }

        public void RatingsPacket()
        {
            if (activePage == null) return;

            if (_contract.Tab.Value == ClanTab.TabType.Ratings)
            {
                LoadingPage.SetActive(false);
                activePage.SetActive(true);
            }
        }
    }

}
