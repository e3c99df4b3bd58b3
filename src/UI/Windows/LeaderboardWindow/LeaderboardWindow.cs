/*
 * Presenter that gets or creates its CLeaderboardWindow contract in Awake and binds the contract's
 * two flags to the active state of the leaderboard panel and the teams indicator. The room type,
 * through those flags, then decides which of the two is visible; in None rooms both are hidden.
 */
using System;
using Red;
using UI.Core;
using UniRx;
using UnityEngine;

namespace UI.Windows.LeaderboardWindow
{
    public class LeaderboardWindow : MonoBehaviour, IPresenter
    {
        [Sirenix.OdinInspector.BoxGroup("Components", true)]
        [Sirenix.OdinInspector.Required]
        [SerializeField]
        private LeaderboardPanel _leaderboardPanel;
        [Sirenix.OdinInspector.BoxGroup("Components", true)]
        [Sirenix.OdinInspector.Required]
        [SerializeField] 
        private TeamsIndicator _teamsIndicator;
        private CLeaderboardWindow _contract;

        public Type ContractType => typeof(CLeaderboardWindow);
        
        void Awake()
        {
            _contract = this.GetOrCreate<CLeaderboardWindow>();
            Bind();
        }

        private void Bind()
        {
            _contract.LeaderboardActive
                .Subscribe(active => _leaderboardPanel.gameObject.SetActive(active));
            _contract.TeamsActive
                .Subscribe(active => _teamsIndicator.gameObject.SetActive(active));
        }
    }
}
