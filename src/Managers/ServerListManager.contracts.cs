/*
 * Shared channel for server list refreshes: State streams progress and errors, ServerList holds
 * the latest parsed config, and UpdateRequired fires when an update is required.
 */
using Red;
using UniRx;

namespace Managers
{
    public class CServerListManager : RContract<CServerListManager>
    {
        public readonly Subject<ServerListManager.RefreshState> State = new Subject<ServerListManager.RefreshState>();
        public readonly ReactiveProperty<Network.ServerListConfig> ServerList = new ReactiveProperty<Network.ServerListConfig>();
    
        public ReactiveCommand UpdateRequired = new ReactiveCommand();
        protected override void Initialize()
        {
            base.Initialize();
        }
    }
}
