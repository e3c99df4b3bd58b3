/*
 * Presents the friends window. Awake registers the CFriendsWindow contract and a CUICanvas in a
 * window-local container, and Start passes that container to the tab manager once registration is
 * done.
 */
using System;
using Red;
using UI.Core;
using UniRx;
using UnityEngine;

namespace UI.Windows
{
	public class FriendsWindow : MonoBehaviour, IPresenter
	{
		[Sirenix.OdinInspector.FoldoutGroup("Components", true, 0), Sirenix.OdinInspector.Required, SerializeField]
		private FriendsTabManager _tabManager;

		private CFriendsWindow _contract;

		private readonly RContainer _windowContainer = new RContainer();

		public Type ContractType
		{
			get
			{
				return typeof(CFriendsWindow);
			}
		}

		private void Awake()
		{
			Bind();
		}

		private void Bind()
		{
			_contract = this.GetOrCreate<CFriendsWindow>();
			_windowContainer.Register(_contract);
			_windowContainer.Register(this.GetOrCreate<CUICanvas>());
		}

		private void Start()
		{
			_tabManager.StartConstruct(_windowContainer);
		}

		public void Close()
		{
			_contract.Close();
		}
	}
}
