/*
 * Acts as the presenter for the game controls. Once settings and the camera manager are available,
 * it gets or creates the window contract and registers the contract and the camera manager in a
 * private container. It then lets the joystick, split button and feed button resolve from that
 * container. Finally it registers the contract with the input system.
 */
using Managers;
using Red;
using Sirenix.OdinInspector;
using UI.Core;
using UnityEngine;
using UniRx;

namespace UI.Windows.GameControlsWindow
{
	public class GameControlsWindow : MonoBehaviour, IPresenter
	{
		[BoxGroup("Components")] [Required] [SerializeField]
		private Joystick _joystick;

		[BoxGroup("Components")] [Required] [SerializeField]
		private FeedButton _feedButton;

		[BoxGroup("Components")] [Required] [SerializeField]
		private SplitButton _splitButtonButton;
		
		
		public System.Type ContractType { get { return typeof(CGameControlsWindow); } }

		private readonly RContainer _windowContainer = new RContainer();
		
		private CGameControlsWindow _contract;


		private async void Awake()
		{
			// Settings must be resolvable before the widgets are built, because SplitButton and
			// FeedButton call App.Common.Resolve<CSettings> synchronously inside AwakeConstruct.
			await App.Common.ResolveAsync<CSettings>();

			var cameraManager = await App.Common.ResolveAsync<CCameraManager>();

			_contract = this.GetOrCreate<CGameControlsWindow>();

			// Registration has to precede the AwakeConstruct calls, because each widget resolves
			// CGameControlsWindow from this container.
			_windowContainer.Register(_contract);
			_windowContainer.Register(cameraManager);

			_joystick.AwakeConstruct(_windowContainer);
			_splitButtonButton.AwakeConstruct(_windowContainer);
			_feedButton.AwakeConstruct(_windowContainer);

			App.Input.Register(_contract);
		}

		public void Close()
		{
			_contract.Close();
		}
	}
}
