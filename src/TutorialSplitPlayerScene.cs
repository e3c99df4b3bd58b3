/*
 * Teaches aiming a split at another cell in three steps: an info panel, then switching the split
 * button's mode, then splitting toward the other cell until an eat collision is reported. Each
 * step's handler removes its own subscription and attaches the next one. The skip handler removes
 * whatever may still be attached. While EnableHandleCameraByActor is false, this scene's Update
 * keeps the camera on all cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UI.Windows;
using GameControlsWindow = UI.Windows.GameControlsWindow;
using UniRx;

public class TutorialSplitPlayerScene : ITutorialScene
{
    public override void StartScene()
    {
        GameBoardTutorial.ClearScene();

        EnableJoystickEvents(false);
        GameBoardTutorial.EnableMoving = false;

        JoystickReset();

        // MakeMe gets 300 at the origin and the other actor gets 100, placed 20 units to the
        // right. That actor is the target to aim at.
        GameBoardTutorial.MakeMe(300, Vector3.zero);
        _otherBacteria = GameBoardTutorial.MakeActor(100, new Vector2(20, 0), GameBoardTutorial.actorDefaultSkin);

        TutorialFadePanel.ShowPlayerSplitPanel();
        TutorialFadePanel.Instance.SplitPlayerPanelOKButtonClickHandler += OnSplitPlayerPanelOKButton;

        EnableSplitEvents(false);
        // The button starts in Shoot mode, so the player's switch in the next step changes the
        // value that the later subscription waits for.
        _gameControls.SplitButtonMode.Value = GameControlsWindow.ButtonModeType.Shoot;

        GameBoardTutorial.EnableHandleCameraByActor = false;

        gameObject.SetActive(true);

        TutorialFadePanel.Instance.TutorialSkipButtonHandler += OnTutorialSkipButton;
    }

    private void OnSplitPlayerPanelOKButton()
    {
        TutorialFadePanel.Instance.SplitPlayerPanelOKButtonClickHandler -= OnSplitPlayerPanelOKButton;

        EnableJoystickEvents(false);
        GameBoardTutorial.EnableMoving = false;

        EnableSwitchEvents(true);

        SplitButtonFront();
        TutorialFinger.Instance.GetComponent<Canvas>().sortingOrder = this.GameBoardTutorial.topSortingOrder;
        var splitButton = GameObject.FindGameObjectWithTag("SplitButton");
        TutorialFinger.Instance.Friction(splitButton.GetComponent<RectTransform>(), TutorialFinger.Side.Up);

        TutorialFadePanel.ShowPlayerSplitWindowSwitch();

        // Skip(1).Take(1) ignores the first value the stream delivers and fires once, on the next
        // change.
        _switchDisposable = _gameControls.SplitButtonMode.Skip(1).Take(1).Subscribe(_ => OnSplitButton());
    }

    private void OnSplitButton()
    {
        EnableSwitchEvents(false);
        EnableShootEvents(false);
        EnableSplitEvents(true);

        SplitButtonReset();
        TutorialFinger.Instance.Hide();
        TutorialFadePanel.Hide();

        GameBoardTutorial.EnableTouchManagerDoubleClick = false;
        GameBoardTutorial.EatPlayerHandler += OnEatPlayerCollision;

        // Every split command is checked against the aim. The subscription survives wrong aims and
        // is disposed only on a good one.
        _splitDisposable = InputManager.SplitCommand.Subscribe(_ => OnTouchManagerDoubleClick(InputManager.ShootSplitWorldPoint.Value));
    }

    private void OnTouchManagerDoubleClick(Vector2 worldPoint)
    {
        Vector2 me = GameBoardTutorial.Me.MassCenter().ToVector2();
        Vector2 clickDirection = worldPoint - me;
        clickDirection.Normalize();

        Vector2 otherDirection = _otherBacteria.MassCenter().ToVector2() - me;
        otherDirection.Normalize();

        // Example: with my mass centre at (0, 0) and the other at (20, 0), a click at (10, 1) is
        // about 5.7 degrees off and splits. A click at (10, 5) is about 26.6 degrees off and only
        // shows the warning.
        float angle = Vector2.Angle(clickDirection, otherDirection);

        if (angle < 10)
        {
            _splitDisposable.Dispose();
            
            GameBoardTutorial.OnSplit(worldPoint);
        }
        else
        {
            TutorialClickWarning.Instance.Show((Vector3)InputManager.ShootSplitWorldPoint.Value);
        }

    }

    private void OnEatPlayerCollision(PlayerController playerCell, PlayerController eatCell)
    {
        GameBoardTutorial.EatPlayerHandler -= OnEatPlayerCollision;
        // Handing the camera back stops this scene's Update from driving it.
        GameBoardTutorial.EnableHandleCameraByActor = true;

        StartCoroutine(WaitTimeout());
    }

    private IEnumerator WaitTimeout()
    {
        yield return new WaitForSeconds(1.20f);

        JoystickReset();

        gameObject.SetActive(false);

        EnableJoystickEvents(true);
        EnableShootEvents(true);
        EnableSplitEvents(true);

        SplitButtonReset();

        TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
        FinishCallback(true);
    }

    void Update()
    {
        if (!GameBoardTutorial.EnableHandleCameraByActor)
            GameBoardBase.Instance.HandleCameraByActor(GameBoardTutorial.GetAllCells());
    }

    private void OnTutorialSkipButton()
    {
        TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
        TutorialFadePanel.Instance.SplitPlayerPanelOKButtonClickHandler -= OnSplitPlayerPanelOKButton;
        GameBoardTutorial.EatPlayerHandler -= OnEatPlayerCollision;
        // The disposables are still null if skip comes before their step, so they are disposed
        // with null-conditional calls.
        _switchDisposable?.Dispose();
        _splitDisposable?.Dispose();
        _layerSave.RestoreLayerRecursively();
        Skip();
    }

    private LayerChanger _layerSave = new LayerChanger();
    private BacteriaActor _otherBacteria;

    private IDisposable _splitDisposable;
    private IDisposable _switchDisposable;

    void Awake()
    {
        // Starting inactive keeps Update from running until StartScene activates the object.
        gameObject.SetActive(false);
    }
}
