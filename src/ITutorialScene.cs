/*
 * Base for tutorial scenes. Setup stores the input manager, the finish callback and the tutorial
 * board, and finds the joystick and split button under the game controls window. The helpers then
 * raise those controls above the overlay or reset them, and Skip undoes all of this and ends the
 * tutorial. The joystick and split button references are static, so the latest Setup sets them for
 * every scene, and Setup must run before the overlay helpers.
 */
using System;
using Managers;
using UI.Windows.GameControlsWindow;
using UnityEngine;

public abstract class ITutorialScene : MonoBehaviour {
    protected GameBoardTutorial GameBoardTutorial;
    protected CInputManager InputManager;
    protected CGameControlsWindow _gameControls;

    /// <summary>
    /// A no-op by default, so calling it before Setup does nothing.
    /// </summary>
    protected Action<bool> FinishCallback = (bool b) => {
    };
    private static GameObject _joystickGO;
    private static GameObject _splitButtonGO;

    public abstract void StartScene();

    public async void Setup(CInputManager inputManager, Action<bool> finishCallback) {
        InputManager = inputManager;
        _gameControls = App.Input.Resolve<CGameControlsWindow>();

        FinishCallback = finishCallback;
        GameBoardTutorial = GameBoardTutorial.Instance;
        var controls = _gameControls.Target;
        _joystickGO = ((GameObject) controls).GetComponentInChildren<Joystick>().gameObject;
        _splitButtonGO = ((GameObject) controls).GetComponentInChildren<SplitButton>().gameObject;
    }

    protected void Skip() {
        StopAllCoroutines();
        TutorialFadePanel.Hide();
        TutorialFinger.Instance.Hide();
        // Returns the finger's canvas to the board's default sorting order.
        TutorialFinger.Instance.GetComponent<Canvas>().sortingOrder = GameBoardTutorial.defSortingOrder;

        SplitButtonReset();
        RestoreControls();

        GameBoardTutorial.EnableMoving = true;
        GameBoardTutorial.EnableTouchManagerDoubleClick = true;
        GameBoardTutorial.EnableHandleCameraByActor = true;

        // Another handler is added on each call. When it runs, it marks the tutorial completed,
        // fires the skipped event, reports false to the finish callback and restores the controls.
        GameBoardTutorial.TutorialStopHandler +=
            () =>
            {
                SettingsManager.Reactive.TutorialCompleted.Value = true;
                ExEvent.TutorialEvents.TutorialSkipped.Call();

                FinishCallback(false);
                RestoreControls();
            };

        GameBoardTutorial.StopTutorial();

        gameObject.SetActive(false);
    }

    protected void JoystickReset() {
        InputManager.ResetControls.Execute();
        _joystickGO.OverlayOff();
    }

    protected void JoystickFront() {
        _joystickGO.OverlayOn(GameBoardTutorial.topSortingOrder);
    }

    protected void SplitButtonReset() {
        _splitButtonGO.OverlayOff();
    }

    protected void SplitButtonFront() {
        _splitButtonGO.OverlayOn(GameBoardTutorial.topSortingOrder);
    }

    /// <summary>
    /// Each Enable helper writes the inverse value to its Suppress flag, so passing true lets that
    /// input through.
    /// </summary>
    protected void EnableSwitchEvents(bool enableSwitch) {
        InputManager.SuppressSwitch.Value = !enableSwitch;
    }

    protected void EnableSplitEvents(bool enableSplit) {
        InputManager.SuppressSplit.Value = !enableSplit;
    }

    protected void EnableShootEvents(bool enableShoot) {
        InputManager.SuppressShoot.Value = !enableShoot;
    }

    protected void EnableJoystickEvents(bool enableEvents) {
        InputManager.SuppressMovement.Value = !enableEvents;
    }

    protected void RestoreControls() {
        EnableSwitchEvents(true);
        EnableSplitEvents(true);
        EnableShootEvents(true);
        EnableJoystickEvents(true);
        // Besides removing the overlay, this also runs the input manager's reset command.
        JoystickReset();
        SplitButtonReset();
    }
}
