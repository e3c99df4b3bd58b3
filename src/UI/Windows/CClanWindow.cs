/*
 * Holds the clan window's selected tab as a reactive value that starts on the clan tab, and closes
 * the window once the resolved network manager reports a disconnect.
 */
using Red;
using UniRx;
using UniRx.Async;

namespace UI.Windows
{
  public class CClanWindow : UI.Core.WindowContract<CClanWindow, UniRx.Unit, int>
    {
      /// <summary> Вкладка клана </summary>
      [RContract.Internal]
      public readonly ReactiveProperty<ClanTab.TabType> Tab = new ReactiveProperty<ClanTab.TabType>(ClanTab.TabType.Clan);

      protected override async UniTask InitializeWindow()
	    {
            var network = await App.Network.ResolveAsync<CNetworkManager>();

            network.OnDisconnected.Subscribe(_ => Close());
	    }
    }
}
