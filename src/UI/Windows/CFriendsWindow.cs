/*
 * Holds the friends window's selected tab as a reactive value that starts on All, and closes the
 * window when the resolved network manager signals a disconnect.
 */
using Red;
using UniRx;
using UniRx.Async;

namespace UI.Windows
{
  public class CFriendsWindow : UI.Core.WindowContract<CFriendsWindow, UniRx.Unit, int>
    {
      public readonly ReactiveProperty<FriendTab.TabType> Tab = new ReactiveProperty<FriendTab.TabType>(FriendTab.TabType.All);

      protected override async UniTask InitializeWindow()
        {
            var network = await App.Network.ResolveAsync<CNetworkManager>();

            network.OnDisconnected.Subscribe(_ => Close());
        }
    }
}
