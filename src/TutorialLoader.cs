/*
 * Drives the tutorial on startup: it either stops it or reports and announces its start.
 */
using System;
using Managers;
using Sirenix.OdinInspector;
using UniRx;
using UniRx.Async;
using UnityEngine;

public class TutorialLoader : MonoBehaviour
{
  private static TutorialLoader _instance;

  /// <summary>
  /// Waits for the input manager to resolve before checking the setting. If the tutorial is already
  /// completed it is stopped. Otherwise analytics are sent and TutorialStarted is raised.
  /// </summary>
  private async void Start()
  {
    var input = await App.Input.ResolveAsync<CInputManager>();

    if (SettingsManager.Reactive.TutorialCompleted.Value)
    {
      _tutorial.StopTutorial();
    }
    else
    {
      TutorialAnalytics.TrySendAnalytics();
      ExEvent.TutorialEvents.TutorialStarted.Call();
    }
  }

  public static TutorialLoader Instance => _instance;
  [SerializeField] private GameBoardTutorial _tutorial;

  /// <summary>
  /// Set in Awake so Instance is ready before any Start runs. The last instance to wake wins.
  /// </summary>
  private void Awake()
  {
    _instance = this;
  }
}
