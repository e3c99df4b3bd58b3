/*
 * Combines on-screen controls, touch and mouse input into one input contract. Initialize resolves
 * the three source contracts and merges their split and shoot commands into single streams. It
 * also merges their move and aim points into read-only reactive properties that hold the latest
 * value from any source. Inputs flow the other way: the reset and suppression flags set here are
 * forwarded to the game controls window.
 */
using System;
using Red;
using UniRx;
using UnityEngine;

namespace Managers
{
    public class CInputManager : RContract<CInputManager>
    {
        [Input] public readonly ReactiveCommand ResetControls = new ReactiveCommand();
        [Input] public readonly ReactiveProperty<bool> SuppressMovement = new ReactiveProperty<bool>(false);
        [Input] public readonly ReactiveProperty<bool> SuppressSplit = new ReactiveProperty<bool>(false);
        [Input] public readonly ReactiveProperty<bool> SuppressShoot = new ReactiveProperty<bool>(false);
        [Input] public readonly ReactiveProperty<bool> SuppressSwitch = new ReactiveProperty<bool>(false);
        [Input] public readonly ReactiveProperty<bool> HideControlsWhileTutorial = new ReactiveProperty<bool>(false);
        [Output] public IObservable<Unit> SplitCommand;
        [Output] public IObservable<Unit> ShootCommand;
        [Output] public IReadOnlyReactiveProperty<Vector2> ShootSplitWorldPoint;
        [Output] public IReadOnlyReactiveProperty<Vector2> MoveNormal;
        [Output] public IReadOnlyReactiveProperty<Vector2> MoveWorldPoint;

        protected override void Initialize()
        {
            // All three sources must already be registered when Initialize runs, and InputManager
            // awaits them before it creates this contract.
            var controls = App.Input.Resolve<UI.Windows.GameControlsWindow.CGameControlsWindow>();
            var touch = App.Input.Resolve<CTouchInputManager>();
            var mouse = App.Input.Resolve<CMouseInputManager>();

            SplitCommand = Observable.Merge(controls.SplitCommand, touch.SplitCommand);
            ShootCommand = Observable.Merge(controls.ShootCommand, touch.ShootCommand);
            
            // The source that emitted most recently sets the value, and mouse and controls are not
            // otherwise ranked.
            MoveNormal       = Observable.Merge(mouse.CursorNormalOrLess,controls.Normal).ToReadOnlyReactiveProperty();
            MoveWorldPoint   = Observable.Merge(mouse.MovePoint, controls.MovePoint).ToReadOnlyReactiveProperty();
            // Touch feeds only the aim point and the commands, never movement.
            ShootSplitWorldPoint  = Observable.Merge(mouse.ShootPoint, controls.SplitShootWorldPoint, touch.SplitShootPoint).ToReadOnlyReactiveProperty();
            ResetControls.Subscribe(_ => controls.ResetControls.Execute());
            // Each suppression flag maps onto a differently named flag on the controls window, and
            // mouse and touch input are not suppressed here.
            SuppressSplit.Subscribe(v => controls.SuppressSplitEvents.Value = v);
            SuppressShoot.Subscribe(v => controls.SuppressShootEvents.Value = v);
            SuppressSwitch.Subscribe(v => controls.SuppressSwitchButton.Value = v);
            SuppressMovement.Subscribe(v => controls.SuppressJoystick.Value = v);
            HideControlsWhileTutorial.Subscribe(h => controls.HideControlsWhileTutorial.Value = h);
        }
    }
}
