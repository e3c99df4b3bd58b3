/*
 * Final tutorial step. It wipes the tutorial board, shows the finish panel with a skip button and,
 * half a second later, raises the play button and a pointing finger above the rest of the UI.
 * Pressing play marks the tutorial completed through the stop handler and hands control back.
 * Pressing skip undoes the sorting changes and calls Skip.
 */
using System;
using Managers;
using UniRx;
using UnityEngine;

public class TutorialSceneFinish : ITutorialScene
{
    public override void StartScene()
    {
        GameBoardTutorial.ClearScene();
        GameBoardTutorial.Free();
        ExEvent.TutorialEvents.TutorialPlayScene.Call();
        
        TutorialFadePanel.ShowFinishPanel();
        TutorialFadePanel.Instance.TutorialSkipButtonHandler += OnTutorialSkipButton;
        InputManager.HideControlsWhileTutorial.Value = true;
        
        // Init is deferred, and the subscription is kept so a skip before the timer fires can
        // cancel it.
        _initTimer = Observable.Timer(TimeSpan.FromSeconds(0.5))
            .Subscribe(_ => Init());
    }

    private IDisposable _initTimer;
    /// <summary>
    /// Tells the skip path whether Init already raised the play button.
    /// </summary>
    private bool _initialized;

    private void Init()
    {
        _initialized = true;
        TutorialFadePanel.Instance.InitPlayButton();
        TutorialFadePanel.Instance.PlayButton.GetComponent<Canvas>().sortingOrder
            = GameBoardTutorial.topSortingOrder;
        
        TutorialFadePanel.Instance.PlayButtonClickHandler += OnPlayButtonClick;
        
        TutorialFinger.Instance.GetComponent<Canvas>().sortingOrder = GameBoardTutorial.topSortingOrder;
        TutorialFinger.Instance.Friction(TutorialFadePanel.Instance.PlayButton.GetComponent<RectTransform>(),
            TutorialFinger.Side.Left);
    }

    private void OnPlayButtonClick()
    {
        TutorialFadePanel.Instance.PlayButtonClickHandler -= OnPlayButtonClick;
        TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
        EnableJoystickEvents(true);
        
        TutorialFinger.Instance.Hide();
        TutorialFadePanel.Instance.DeinitPlayButton();
        TutorialFadePanel.Hide();
        
        // Subscribed before StopTutorial, because StopTutorial invokes this handler as its last
        // step.
        GameBoardTutorial.TutorialStopHandler += () =>
        {
            SettingsManager.Reactive.TutorialCompleted.Value = true;

            RestoreControls();

            ExEvent.TutorialEvents.TutorialFinished.Call();
        };
        
        GameBoardTutorial.StopTutorial();
        
        FinishCallback.Invoke(false);
    }

    private void OnTutorialSkipButton()
    {
        TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
        TutorialFadePanel.Instance.PlayButtonClickHandler -= OnPlayButtonClick;
        _initTimer?.Dispose();
        
        TutorialFinger.Instance.GetComponent<Canvas>().sortingOrder = GameBoardTutorial.defSortingOrder;
        // Before Init the play button was never initialized or raised, so it is left alone.
        if (_initialized)
        {
            TutorialFadePanel.Instance.PlayButton.GetComponent<Canvas>().sortingOrder
                = GameBoardTutorial.defSortingOrder;
            TutorialFadePanel.Instance.DeinitPlayButton();
        }

        Skip();
    }
}
