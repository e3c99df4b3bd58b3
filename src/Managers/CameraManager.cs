/*
 * Publishes the inspector-assigned UI and battle cameras through the camera contract at Start and
 * registers that contract in the common container.
 */
using Red;
using UniRx;
using UnityEngine;

namespace Managers
{
    public class CameraManager : MonoBehaviour
    {
        [SerializeField] private Camera _uiCamera;
        [SerializeField] private Camera _battleCamera;

        private readonly CompositeDisposable _dispose = new CompositeDisposable();
        private CCameraManager _contract;

        public void Start()
        {
            _contract = this.GetOrCreate<CCameraManager>().AddTo(_dispose);
            _contract.UICamera.Value = _uiCamera;
            _contract.BattleCamera.Value = _battleCamera;
            App.Common.Register(_contract).AddTo(_dispose);
        }

        /// <summary>
        /// Clear disposes both the contract and its registration, since Start added both to this
        /// collection.
        /// </summary>
        private void OnDisable() => _dispose.Clear();
    }
}
