/*
 * Presents the clan window. Awake gets or creates the CClanWindow contract and registers it in a
 * window-local container, and Start hands that container to the tab manager, which needs the
 * registration done first.
 */
using System;
using Red;
using UI.Core;
using UniRx;
using UnityEngine;

namespace UI.Windows
{
	public class ClanWindow : MonoBehaviour, IPresenter
	{
    [Sirenix.OdinInspector.BoxGroup("Components", true, false, 0), Sirenix.OdinInspector.Required] public ClanTabManager ClanTabManager;
    
    private CClanWindow _contract;

    // IPresenter
    public Type ContractType
    {
      get
      {
        return typeof(CClanWindow);
      }
    }
		private void Awake()
		{
			  _contract = this.GetOrCreate<CClanWindow>().AddTo(this._dispose);
			  _windowContainer.Register(_contract).AddTo(this._dispose);
      }

    public void Close()
    {
      _contract.Close();
    }

    void Start()
    {
      this.ClanTabManager.StartConstruct(_windowContainer);
    }

    private void OnDestroy()
    {
      // Clearing disposes the contract and its registration, both of which Awake added to
      // _dispose.
      _dispose.Clear();
    }

    private readonly RContainer _windowContainer = new RContainer();
    private readonly CompositeDisposable _dispose = new CompositeDisposable();
  }
}
