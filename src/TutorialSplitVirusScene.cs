/*
 * Runs the tutorial step where the player splits, shoots mass at a virus, and then eats the other
 * bacteria. Each stage is an event handler that unsubscribes itself and subscribes the next one.
 * Two stages wait on a pair of flags, so whichever of the two conditions arrives second moves the
 * flow on. The skip button removes every handler this scene may have added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle.CellsControllers;
using UI.Windows;
using GameControlsWindow = UI.Windows.GameControlsWindow;
using UniRx;
using UnityEngine;

public class TutorialSplitVirusScene : ITutorialScene
{
  /// <summary>
  /// These two flags must both be set before the scene finishes: a 3 second timer and a cell mass
  /// above 200.
  /// </summary>
  private bool eatMassTimeoutFlag = false;
  private bool eatMassValueFlag   = false;

  /// <summary>
  /// Set by whichever comes first after the collision: a panel click once the 1.2 s delay has
  /// passed, or a joystick move.
  /// </summary>
  private bool             eatModeClickTimeoutFlag = false;
  private bool             eatModeJoystickMoveFlag = false;
  private BacteriaActor    otherBacteria;
  private VirusController virus;

  /// <summary>
  /// Counts shots aimed at the virus. Only the first four are fired.
  /// </summary>
  private int shootMassCount = 0;
  private IDisposable _shootDisposable;
  private IDisposable _switchDisposable;

  /// <summary>
  /// Saves otherBacteria's layers when it is raised to the overlay layer, so they can be restored
  /// later.
  /// </summary>
  LayerChanger layerSave = new LayerChanger();

  /// <summary>
  /// Starts inactive so Update does not drive the camera until StartScene activates the object.
  /// </summary>
  void Awake()
  {
    gameObject.SetActive(false);
  }

  public override void StartScene()
  {
    GameBoardTutorial.ClearScene();
    GameBoardTutorial.EnableMoving          = false;
    GameBoardTutorial.EnableVirusBlow       = true;

    // The player's cell is created with mass 190 at the origin, the virus at (22,0) and the other
    // bacteria with mass 300 at (50,0), so the virus sits between them.
    GameBoardTutorial.MakeMe(190, Vector3.zero);
    virus          = GameBoardTutorial.MakeVirus(100, new Vector2(22, 0), Vector2.zero);
    otherBacteria = GameBoardTutorial.MakeActor(300, new Vector2(50, 0), GameBoardTutorial.actorDefaultSkin);

    TutorialFadePanel.ShowVirusSplitPanel();
    TutorialFadePanel.Instance.SplitVirusPanelOKButtonClickHandler += OnSplitVirusPanelOKButton;

    _gameControls.SplitButtonMode.Value = GameControlsWindow.ButtonModeType.Split;

    // While this is false, Update frames the camera on all cells each frame.
    GameBoardTutorial.EnableHandleCameraByActor = false;

    gameObject.SetActive(true);

    TutorialFadePanel.Instance.TutorialSkipButtonHandler += OnTutorialSkipButton;
  }

  private void OnSplitVirusPanelOKButton()
  {
    TutorialFadePanel.Instance.SplitVirusPanelOKButtonClickHandler -= OnSplitVirusPanelOKButton;

    EnableJoystickEvents(false);
    EnableSplitEvents(true);

    SplitButtonFront();
    TutorialFinger.Instance.GetComponent<Canvas>().sortingOrder = GameBoardTutorial.topSortingOrder;

    var button = GameObject.FindGameObjectWithTag("SplitButton");
    TutorialFinger.Instance.Friction(button.GetComponent<RectTransform>(), TutorialFinger.Side.Up);

    TutorialFadePanel.ShowVirusWindowSwitch();

    // The mode is set to Split before subscribing, so the value replayed on subscribe is Split and
    // Skip(1) drops it. The first real change then calls OnSplitButton once, because of Take(1).
    _gameControls.SplitButtonMode.Value = GameControlsWindow.ButtonModeType.Split;
    _switchDisposable = _gameControls.SplitButtonMode.Skip(1).Take(1).Subscribe(_ => OnSplitButton());
  }

  private void OnSplitButton()
  {
    EnableSwitchEvents(false);
    SplitButtonReset();
    TutorialFinger.Instance.Hide();

    TutorialFadePanel.Hide();

    shootMassCount = 0;
    GameBoardTutorial.EnableTouchManagerDoubleClick = false;
    GameBoardTutorial.PlayerVirusCollisionHandler += OnPlayerVirusCollision;
    EnableSplitEvents(false);
    EnableShootEvents(true);

    _shootDisposable = InputManager.ShootCommand
                                   .Subscribe(_ => OnTouchManagerDoubleClick(InputManager.ShootSplitWorldPoint.Value));
  }

  /// <summary>
  /// A shot is accepted only within 12 degrees of the direction to the virus. With the player at
  /// the origin and the virus at (22,0), a tap at (10,1) is about 5.7 degrees off and fires. A tap
  /// at (0,10) is 90 degrees off and shows a warning instead. Aimed shots after the fourth are
  /// counted but not fired.
  /// </summary>
  private void OnTouchManagerDoubleClick(Vector2 worldPoint)
  {
    var myPosition = GameBoardTutorial.Me.MassCenter().ToVector2();

    Vector2 shotDirection = (worldPoint - myPosition);
    shotDirection.Normalize();

    Vector2 virusVec = (virus.transform.position.ToVector2() - myPosition);
    virusVec.Normalize();

    var ang = Vector2.Angle(shotDirection, virusVec);

    if (ang < 12.0f)
    {
      ++shootMassCount;
      if (shootMassCount <= 4)
        GameBoardTutorial.OnShoot(worldPoint);
    }
    else
      TutorialClickWarning.Instance.Show(InputManager.ShootSplitWorldPoint.Value);
  }

  private void OnPlayerVirusCollision(PlayerController playerCell, VirusController virusCell)
  {
    // Collisions of the player's own cells are ignored. Only a part of the other bacteria touching
    // the virus moves the step on.
    if (!otherBacteria.Parts.Contains(playerCell))
      return;

    _shootDisposable.Dispose();

    GameBoardTutorial.PlayerVirusCollisionHandler -= OnPlayerVirusCollision;
    GameBoardTutorial.EnableTouchManagerDoubleClick = false;

    layerSave.SetLayerRecursively(otherBacteria, GameBoardTutorial.overlayLayerId);

    JoystickFront();
    // The joystick is usable at once, but a panel click is only accepted after the 1.2 s delay.
    StartCoroutine(WaitClickTimeout());

    EnableJoystickEvents(true);
    GameBoardTutorial.EnableMoving = true;
    GameBoardTutorial.JoystickMoveHandler += OnWaitJoystickMove;
    GameBoardTutorial.EnableVirusBlow = false;

    TutorialFadePanel.ShowVirusWindowEat();
  }

  private IEnumerator WaitClickTimeout()
  {
    yield return new WaitForSeconds(1.2f);

    // If the joystick already moved during the delay, the click handler is never added.
    if (!eatModeJoystickMoveFlag)
    {
      TutorialFadePanel.Instance.ClickHandler += OnEatModeTouchManagerClick;
    }
  }

  private void OnEatModeTouchManagerClick()
  {
    TutorialFadePanel.Instance.ClickHandler -= OnEatModeTouchManagerClick;
    // Both handlers unsubscribe both events, so only the first of a click or a move is acted on.
    GameBoardTutorial.JoystickMoveHandler -= OnWaitJoystickMove;

    if (!eatModeClickTimeoutFlag)
    {
      eatModeClickTimeoutFlag = true;
      CheckEatModeClickOrMove();
    }
  }

  private void OnWaitJoystickMove()
  {
    TutorialFadePanel.Instance.ClickHandler -= OnEatModeTouchManagerClick;
    GameBoardTutorial.JoystickMoveHandler -= OnWaitJoystickMove;

    if (!eatModeJoystickMoveFlag)
    {
      eatModeJoystickMoveFlag = true;
      CheckEatModeClickOrMove();
    }
  }

  private void CheckEatModeClickOrMove()
  {
    // Both callers set one of these flags first, so every call here reaches ProccessEat.
    if (eatModeClickTimeoutFlag || eatModeJoystickMoveFlag)
    {
      ProccessEat();
    }
  }

  private void ProccessEat()
  {
    TutorialFadePanel.Hide();

    layerSave.RestoreLayerRecursively();
    
    GameBoardTutorial.EatPlayerHandler += OnEatPlayer;
    GameBoardTutorial.JoystickMoveHandler += OnJoystickMove;
  }

  /// <summary>
  /// The 3 second timer starts on the first joystick move after ProccessEat, not when eating
  /// starts.
  /// </summary>
  private void OnJoystickMove()
  {
    GameBoardTutorial.JoystickMoveHandler -= OnJoystickMove;
    StartCoroutine(WaitEatMassTimeout());
  }

  private void OnEatPlayer(PlayerController cell, PlayerController food)
  {
    cell.ShowMass(true);

    // Fires once, when an eating cell's mass goes above 200. For example, a cell at 190 must gain
    // more than 10.
    if (cell.Mass > 200 && !eatMassValueFlag)
    {
      eatMassValueFlag = true;

      GameBoardTutorial.EatPlayerHandler -= OnEatPlayer;
      CheckEatMassFinish();
    }
  }

  private IEnumerator WaitEatMassTimeout()
  {
    yield return new WaitForSeconds(3.0f);

    eatMassTimeoutFlag = true;
    CheckEatMassFinish();
  }

  /// <summary>
  /// Called from both the mass check and the timer, so it completes on whichever finishes second.
  /// </summary>
  private void CheckEatMassFinish()
  {
    if (eatMassValueFlag && eatMassTimeoutFlag)
    {
      EnableJoystickEvents(false);
      JoystickReset();
      gameObject.SetActive(false);
      EnableSplitEvents(false);
      SplitButtonReset();

      GameBoardTutorial.EnableHandleCameraByActor = true;
      TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
      FinishCallback(true);
    }
  }

  /// <summary>
  /// Runs only while the scene object is active, between StartScene and the end of the scene.
  /// </summary>
  private void Update()
  {
    if (!GameBoardTutorial.EnableHandleCameraByActor)
      GameBoardBase.Instance.HandleCameraByActor(GameBoardTutorial.GetAllCells());
  }

  /// <summary>
  /// Unsubscribing a handler that was never added has no effect, so every possible handler is
  /// removed whatever stage the scene reached. The disposables use ?. because they are assigned
  /// only at later stages.
  /// </summary>
  private void OnTutorialSkipButton()
  {
    TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
    TutorialFadePanel.Instance.SplitVirusPanelOKButtonClickHandler -= OnSplitVirusPanelOKButton;
    GameBoardTutorial.PlayerVirusCollisionHandler -= OnPlayerVirusCollision;
    GameBoardTutorial.EatPlayerHandler -= OnEatPlayer;
    GameBoardTutorial.JoystickMoveHandler -= OnJoystickMove;
    GameBoardTutorial.JoystickMoveHandler -= OnWaitJoystickMove;
    TutorialFadePanel.Instance.ClickHandler -= OnEatModeTouchManagerClick;
    _switchDisposable?.Dispose();
    _shootDisposable?.Dispose();

    layerSave.RestoreLayerRecursively();

    Skip();
  }
}
