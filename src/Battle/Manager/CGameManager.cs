/*
 * Builds game-level reactive state from GameState and two services resolved during asynchronous
 * initialization. Fps is set before the awaits, while Spectate, Menu and every subscription are
 * wired only after CServerListManager and CNetworkManager resolve. State changes then drive the
 * spectator flag, reset scores when a battle session starts and submit the high score on return to
 * MenuConnected. A network disconnect forces Disconnected, and update-required signals from both
 * services are forwarded through one command.
 */
using Battle.Skins;
using Managers;
using Network.Models;
using Red;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace Battle.Manager
{
    public class CGameManager : RContractAsync<CGameManager>
    {
        public readonly ReactiveProperty<GameState> GameState = new ReactiveProperty<GameState>();

        [Input]
        public readonly ReactiveProperty<int> Score = new ReactiveProperty<int>(0);

        [Output]
        public readonly ReactiveProperty<int> HiScore = new ReactiveProperty<int>(0);

        [Internal]
        public readonly ReactiveCommand<int> SubmitHiScore = new ReactiveCommand<int>();

        [Output("Indicates spectator state changed")]
        public readonly ReactiveCommand<bool> OnSpectator = new ReactiveCommand<bool>();

        [Input] public ReactiveCommand Spectate;

        [Input] public ReactiveCommand Menu;

        [Internal] 
        public IReadOnlyReactiveProperty<int?> Fps;

        [Internal] 
        public readonly ReactiveCommand UpdateRequired = new ReactiveCommand();

        [System.Diagnostics.DebuggerStepThrough]
        protected override async UniTask InitializeAsync()
        {
            var settings = App.Common.Resolve<CSettings>();
            if (Application.platform == RuntimePlatform.WebGLPlayer) /* no FPS for WEBGL */
            {
                // On WebGL Fps stays null; elsewhere the battery-saving setting maps through
                // IsHighFps to 60 when true and 30 when false.
                Fps = new ReadOnlyReactiveProperty<int?>(null);
            }
            else
            {
                Fps = settings.BatterySaving.Select(BatterySavingHelper.IsHighFps)
                    .Select(high => (int?) (high ? 60 : 30))
                    .ToReactiveProperty();
            }

            var serverListManager = await App.Common.ResolveAsync<CServerListManager>();

            var networkManager = await App.Network.ResolveAsync<CNetworkManager>();

            // ToReactiveCommand makes each command executable only while its mapped state holds:
            // Spectate in MenuConnected, Menu in Spectator or BattleSession.
            Spectate = GameState.Select(s => s == Manager.GameState.MenuConnected).ToReactiveCommand();
            Menu = GameState.Select(s => s == Manager.GameState.Spectator || s == Manager.GameState.BattleSession).ToReactiveCommand();

            GameState.Select(s => s == Manager.GameState.Spectator)
                .DistinctUntilChanged()
                .Subscribe(b => OnSpectator.Execute(b));

            GameState.Where(s => s == Manager.GameState.BattleSession).Subscribe(_ =>
            {
                Score.Value = 0;
                HiScore.Value = 0;
            });

            // Taking the max keeps HiScore from falling. With Score 5 and HiScore 3, this emits 5
            // and writes HiScore; that change feeds back max(5,5), which DistinctUntilChanged
            // drops, so the write doesn't loop.
            Score.CombineLatest(HiScore, Mathf.Max)
                .DistinctUntilChanged()
                .Subscribe(s => HiScore.Value = s);

            GameState.Where(s => s == Manager.GameState.MenuConnected).Subscribe(_ => SubmitHiScore.Execute(HiScore.Value));

            networkManager.OnDisconnected.Subscribe(_ => GameState.Value = Manager.GameState.Disconnected);

            serverListManager.UpdateRequired.Merge(networkManager.UpdateRequired).Subscribe(_ => UpdateRequired.Execute());
        }
    }
}
