/*
 * Builds the button bar's state as reactive properties derived from game manager state, account
 * info and settings. InitializeWindow first ties the window's own open or closed state to tutorial
 * completion. It then awaits the game manager and the account info before assigning the
 * properties, so they stay null until both resolve.
 */
using System;
using Battle.Manager;
using Managers;
using Network.Models;
using Red;
using UI.Core;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace UI.Windows.ButtonsWindow
{
    public class CButtonsWindow : WindowContract<CButtonsWindow, Unit, int>
    {
        public readonly ReactiveProperty<RectTransform> CoinsTarget = new ReactiveProperty<RectTransform>();

        [Internal]
        public IReadOnlyReactiveProperty<int> Coins;
        [Internal]
        public IReadOnlyReactiveProperty<int> HiScore;
        [Internal]
        public IReadOnlyReactiveProperty<bool> InBattleNow;
        [Internal]
        public IReadOnlyReactiveProperty<bool> InMenuNow;
        [Internal]
        public IReadOnlyReactiveProperty<bool> ClanButtonActive;
        [Internal]
        public IReadOnlyReactiveProperty<bool> ChatButtonActive;
        [Internal]
        public IReadOnlyReactiveProperty<bool> ScoreActive;
        /// <summary>
        /// This starts as a fresh command, but InitializeWindow replaces it with the game manager's
        /// Menu command.
        /// </summary>
        [Internal]
        public ReactiveCommand MenuCommand = new ReactiveCommand();

        protected override async UniTask InitializeWindow()
        {
            CSettings settings = App.Common.Resolve<CSettings>();

            // While the tutorial is incomplete, each distinct false closes the window. The first
            // true ends TakeWhile, which fires the completion handler and opens it. For example,
            // false, false, true closes once (the duplicate is dropped) and then opens; an initial
            // true opens at once.
            settings.TutorialCompleted
               .DistinctUntilChanged()
               .TakeWhile(completed => !completed)
               .Subscribe(OnTutorialPending, OnTutorialCompleted);

            // ResolveAsync here yields a task of a task, hence the double await.
            CGameManager  mgr  = await await App.Common.ResolveAsync<CGameManager>();
            CAccountInfo user = await App.Network.ResolveAsync<CAccountInfo>();

            HiScore  = mgr.HiScore;
            Coins    = user.Coins;
            MenuCommand = mgr.Menu;

            // Battle counts both spectating and an active battle session.
            IObservable<bool> inBattle = mgr.GameState
                                            .Select(s => s == GameState.Spectator
                                                      || s == GameState.BattleSession);

            IObservable<bool> inMenu = mgr.GameState
                                          .Select(s => s == GameState.MenuConnected);

            InBattleNow = inBattle.ToReactiveProperty();
            InMenuNow   = inMenu.ToReactiveProperty();

            // Clan access needs an existing clan or account level 5 or higher. For example, level
            // 4 without a clan hides the button and level 5 shows it.
            IObservable<bool> allowClan = user.Data.Select(d => d.haveClan || d.level >= 5);

            // The button is shown only when the player is both in the menu and allowed.
            // CombineLatest emits nothing until both sources have produced a value.
            ClanButtonActive = InMenuNow.CombineLatest(allowClan, (menu, allow) => menu && allow)
                                        .ToReactiveProperty();

            // Chat is hidden during a battle session and until the tutorial is completed, but
            // spectating still allows it.
            ChatButtonActive = mgr.GameState
                                  .Select(s => s != GameState.BattleSession)
                                  .CombineLatest(settings.TutorialCompleted,
                                                 (state, tutor) => state && tutor)
                                  .ToReactiveProperty();

            // Score is hidden only while spectating.
            ScoreActive = mgr.GameState.Select(s => s != GameState.Spectator)
                             .ToReactiveProperty();
        }

        private void OnTutorialPending(bool stillNotCompleted) => Close();

        private void OnTutorialCompleted() => Open();
    }
}
