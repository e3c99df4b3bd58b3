/*
 * Runs the tutorial step about mass. It clears the board, creates the player and another
 * bacterium, and shows an explanation panel. After the OK button, the other bacterium shoots mass
 * on the overlay layer, is then destroyed, and movement is enabled. The step finishes only when
 * two things are true: three seconds have passed since the first joystick move, and a player
 * cell's mass is above 150. It then unhooks its handlers and reports success. The skip button
 * unhooks everything and skips instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle.CellsControllers;
using UnityEngine;

public class TutorialMassScene : ITutorialScene
{
    private bool eatMassTimeoutFlag = false;
    private bool eatMassValueFlag = false;

    private LayerChanger layerSave = new LayerChanger();
    
    private BacteriaActor otherBacteria;

    void Awake()
    {
        // Starts inactive so Update does not run until StartScene activates the object.
        gameObject.SetActive(false);
    }

	public override void StartScene()
	{
        EnableSplitEvents(false);
        GameBoardTutorial.EnableMoving = false;
        GameBoardTutorial.ClearScene();
        GameBoardTutorial.MakeMe(80, Vector3.zero);
        otherBacteria = GameBoardTutorial.MakeActor(500, new Vector2(60, 5), GameBoardTutorial.actorDefaultSkin);
        TutorialFadePanel.Instance.MassPanelOKButtonHandler += OnMassPanelOKButtonClick;
        TutorialFadePanel.ShowMassPanel();
        gameObject.SetActive(true);
        // The skip handler stays attached for the whole step and is removed either on finish or on
        // skip.
        TutorialFadePanel.Instance.TutorialSkipButtonHandler += OnTutorialSkipButton;
	}

    void OnMassPanelOKButtonClick() {
        EnableJoystickEvents(false);
        GameBoardTutorial.EnableMoving = false;
        GameBoardTutorial.EnableTouchManagerDoubleClick = false;
        GameBoardTutorial.EnableHandleCameraByActor = false;
        TutorialFadePanel.Instance.MassPanelOKButtonHandler -= OnMassPanelOKButtonClick;
        TutorialFadePanel.Hide();
        TutorialFadePanel.ShowEmpty();
        layerSave.SetLayerRecursively(otherBacteria, GameBoardTutorial.overlayLayerId);
        layerSave.SetLayerRecursively(GameBoardTutorial.Me, GameBoardTutorial.overlayLayerId);
        StartCoroutine(SpawnMass());
    }

    IEnumerator SpawnMass() {
        // i runs from 0 through 10, giving 11 shots. Each is aimed from the shooter's mass center
        // along (-1, 0), rotated by a random value from -30 to 30, and waits 0.1 to 0.3 seconds
        // before the next.
        for (int i = 0; i <= 10; i++) {
            List<MassController> res = GameBoardTutorial.ShootMass(otherBacteria, otherBacteria.MassCenter() + Vector3Extension.Rotate(new Vector3(-1, 0), -30 + UnityEngine.Random.value * 60));
            layerSave.SetLayerRecursively(res, GameBoardTutorial.overlayLayerId);
            yield return new WaitForSeconds(0.1f + UnityEngine.Random.value * 0.2f);
        }
        // Hands the camera back to actor-driven handling, which also stops Update from framing all
        // cells.
        GameBoardTutorial.EnableHandleCameraByActor = true;
        TutorialFadePanel.ShowEmpty();
        yield return new WaitForSeconds(0.8f);
        GameBoardTutorial.DestroyActor(otherBacteria);
        otherBacteria = null;
        JoystickFront();
        GameBoardTutorial.JoystickMoveHandler += OnJoystickMove;
        EnableJoystickEvents(true);
        GameBoardTutorial.EnableMoving = true;
        // Both flags are reset just before the eat handler is attached, so only progress from this
        // point counts.
        eatMassTimeoutFlag = false;
        eatMassValueFlag = false;
        GameBoardTutorial.EatMassHandler += OnEatMass;
    }

    void OnJoystickMove() {
        GameBoardTutorial.JoystickMoveHandler -= OnJoystickMove;
        TutorialFadePanel.Hide();
        layerSave.RestoreLayerRecursively();
        // The three-second timer starts at the first joystick move, not when the eat handler is
        // attached.
        StartCoroutine(WaitEatMassTimeout());
    }

    IEnumerator WaitEatMassTimeout() {
        yield return new WaitForSeconds(3f);
        eatMassTimeoutFlag = true;
        CheckEatMassFinish();
    }

    void OnEatMass(PlayerController cell) {
        cell.ShowMass(true);
        // The threshold is strictly above 150. ShowMass runs on every eat until the first
        // qualifying cell, after which the handler detaches.
        if (cell.Mass > 150 && !eatMassValueFlag) {
            eatMassValueFlag = true;
            GameBoardTutorial.EatMassHandler -= OnEatMass;
            CheckEatMassFinish();
        }
    }

    /// <summary>
    /// Called by both the timer and the eat handler, each at most once, so the step finishes
    /// exactly once, when the second of them arrives.
    /// </summary>
    void CheckEatMassFinish() {
        if (eatMassValueFlag && eatMassTimeoutFlag) {
            JoystickReset();
            EnableJoystickEvents(false);
            gameObject.SetActive(false);
            TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
            FinishCallback(true);
        }
    }

    void Update() {
        // While actor camera handling is off, the camera is fitted around all cells every frame.
        if (!GameBoardTutorial.EnableHandleCameraByActor) GameBoardBase.Instance.HandleCameraByActor(GameBoardTutorial.GetAllCells());
    }
    
    
    /// <summary>
    /// Removing a delegate that was never added or was already removed does nothing, so skip works
    /// at any stage of the step.
    /// </summary>
    void OnTutorialSkipButton()
    {
        TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
        GameBoardTutorial.JoystickMoveHandler -= OnJoystickMove;
        GameBoardTutorial.EatMassHandler -= OnEatMass;
        TutorialFadePanel.Instance.MassPanelOKButtonHandler -= OnMassPanelOKButtonClick;
        layerSave.RestoreLayerRecursively();
        Skip();
    }
}
