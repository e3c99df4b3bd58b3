/*
 * Creates and registers the input contract only after the game controls, touch and mouse contracts
 * have resolved, because the contract resolves all three in its Initialize.
 */
using System;
using UI.Windows.GameControlsWindow;
using UniRx;
using Red;
using UnityEngine;

namespace Managers
{
    public class InputManager : MonoBehaviour
    {
        private CInputManager _contract;

        private async void Awake()
        {
            await App.Input.ResolveAsync<CGameControlsWindow>();
            await App.Input.ResolveAsync<CTouchInputManager>();
            await App.Input.ResolveAsync<CMouseInputManager>();

            _contract = this.GetOrCreate<CInputManager>();
            App.Input.Register(_contract);
        }
    }
}
