/*
 * Presenter that gets its CDummyWindow contract on Awake, registers it in a private container, and
 * forwards Close to the contract. Both registrations share one disposable group that is cleared on
 * destroy.
 */
using System;
using Red;
using UI.Core;
using UniRx;
using UnityEngine;

namespace UI.Windows
{
    public class DummyWindow : MonoBehaviour, IPresenter
    {
        private readonly RContainer _windowContainer = new RContainer();
        private readonly CompositeDisposable _dispose   = new CompositeDisposable();
        
        private CDummyWindow _contract;

        public Type ContractType => typeof(CDummyWindow);

        private void Awake()
        {
            _contract = this.GetOrCreate<CDummyWindow>()
                .AddTo(_dispose);

            _windowContainer.Register(_contract).AddTo(_dispose);
        }

        public void Close()
        {
            _contract.Close();
        }

        private void OnDestroy()
        {
            _dispose.Clear();
        }
    }
}
