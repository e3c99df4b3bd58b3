/*
 * Holds the reactive state shared by the game controls widgets: flags set from outside to suppress
 * parts of the controls, and values and commands that the joystick and buttons push out. After it
 * resolves the game manager, it opens the window in two cases: the game is in a battle session, or
 * the tutorial is not completed and the controls are not force-hidden. In every other case it
 * closes the window.
 */
using Battle.Manager;
using UI.Core;
using UniRx;
using UniRx.Async;
using UnityEngine;


namespace UI.Windows.GameControlsWindow
{
    public class CGameControlsWindow : WindowContract<CGameControlsWindow, Unit, int>
    {
        #region Interface

        public readonly ReactiveCommand ResetControls = new ReactiveCommand();
        /// <summary>
        /// Starts in Split mode. SplitButton switches this between Split and Shoot when ControlsV2
        /// is off, and the button's sprite follows it.
        /// </summary>
        public readonly ReactiveProperty<ButtonModeType> SplitButtonMode = new ReactiveProperty<ButtonModeType>(ButtonModeType.Split);

        [Input] public readonly ReactiveProperty<bool> SuppressJoystick = new ReactiveProperty<bool>();
        [Input] public readonly ReactiveProperty<bool> SuppressSplitEvents = new ReactiveProperty<bool>();
        [Input] public readonly ReactiveProperty<bool> SuppressShootEvents = new ReactiveProperty<bool>();
        /// <summary>
        /// SplitButton reads this and ignores the mode switch click while it is true.
        /// </summary>
        [Input] public readonly ReactiveProperty<bool> SuppressSwitchButton = new ReactiveProperty<bool>();
        [Input] public readonly ReactiveProperty<bool> HideControlsWhileTutorial = new ReactiveProperty<bool>();

        public readonly ReactiveProperty<Vector2> MovePoint = new ReactiveProperty<Vector2>();

        [Output("Joystick direction, limited with normalized, minimum is 0")]
        public readonly ReactiveProperty<Vector2> Normal = new ReactiveProperty<Vector2>();

        [Output("Point on circle with radius == Screen.height/2 in case of ControlsV2")]
        public readonly ReactiveProperty<Vector2> SplitShootWorldPoint = new ReactiveProperty<Vector2>();

        [Output]
        public readonly ReactiveCommand ShootCommand = new ReactiveCommand();

        public readonly ReactiveCommand SplitCommand = new ReactiveCommand();

        #endregion


        protected override async UniTask InitializeWindow()
        {
            var cGameManager = await App.Common.ResolveAsync<CGameManager>();

            var cSettings = App.Common.Resolve<CSettings>();

            // True only while the tutorial is unfinished and HideControlsWhileTutorial is false.
            // For example, with the tutorial completed the result is false whatever the force-hide
            // flag says.
            var showForTutorial = Observable.CombineLatest(
                cSettings.TutorialCompleted,
                HideControlsWhileTutorial,
                (tutorCompleted, forceHide) =>
                !tutorCompleted
                && !forceHide);

            var sessionState = cGameManager.GameState
                .Select(s => s == GameState.BattleSession);

            // CombineLatest emits only after both sources have produced a value, and then again on
            // every change of either one. The single `|` is a plain boolean OR here. In a battle
            // session the window opens even if the tutorial is completed. Outside a battle, with
            // the tutorial completed, it closes.
            Observable.CombineLatest(showForTutorial, sessionState, (forTutorial, inBattle) => forTutorial | inBattle)
                .Subscribe(thenShow =>
                {
                    if (thenShow)
                    {
                        Open();
                    }
                    else
                    {
                        Close();
                    }
                });
        }
    }
}
