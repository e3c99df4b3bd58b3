/*
 * Holds the settings window's selected tab, which starts at Main. Once the network manager
 * resolves, it closes the window on every disconnect.
 */
using Network;
using UI.Core;
using UniRx;
using UniRx.Async;

namespace UI.Windows.SettingsWindow
{
	public class CSettingsWindow : WindowContract<CSettingsWindow, Unit, int>
	{
		public readonly ReactiveProperty<SettingsTabType> Tab = new ReactiveProperty<SettingsTabType>(SettingsTabType.Main);

		protected override async UniTask InitializeWindow()
		{
			var cNetworkManager = await App.Network.ResolveAsync<CNetworkManager>();

			cNetworkManager.OnDisconnected.Subscribe(a => Close());
		}
	}
}
