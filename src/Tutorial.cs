/*
 * Runs the tutorial scenes one after another from Update. A scene starts only after the previous
 * one's finish callback has moved nextSceneIndex past it. Start fills the list after the input
 * manager is resolved, and until then both indices stay at -1, so Update does nothing. A scene
 * that finishes with false, or the last scene finishing, fires TutorialFinishHandler and
 * deactivates the object.
 */
using System;
using System.Collections.Generic;
using Battle;
using UniRx;
using UnityEngine;
using Managers;

/// <summary>
/// Главный класс обучения, включает в себя обучающие сцены, список = последоватеьности
/// </summary>
public class Tutorial : MonoBehaviour
{
    private static Tutorial instance;


    private List<ITutorialScene> scenes = new List<ITutorialScene>();

    private int curSceneIndex = -1;
    private int nextSceneIndex = -1;

    public TutorialWelcomeScene welcomeScene;
    public TutorialJoystickMoveScene joystickMoveScene;
    public TutorialMassScene massScene;
    public TutorialSceneFinish finishScene;
    public TutorialEatScene eatScene;
    public TutorialSplitVirusScene splitVirusScene;
    public TutorialSplitPlayerScene splitPlayerScene;

    /// <summary>
    /// The handlers start as empty delegates so they can be invoked without null checks.
    /// </summary>
    public System.Action SceneStartHandler = () => { };
    public System.Action SceneFinishHandler = () => { };
    public System.Action TutorialFinishHandler = () => { };
    private TutorialAnalytics tutorialAnalytics;

    public static Tutorial Instance => instance;

    private CInputManager _inputManager;

    private void Awake()
    {
        instance = this;
    }

    private async void Start()
    {
        var commonSettings = App.Common.Resolve<CSettings>();

        if (commonSettings.TutorialCompleted.Value)
        {
            // Deactivating the object also stops Update, so no scene ever starts.
            gameObject.SetActive(false);
            return;
        }

        _inputManager = await App.Input.ResolveAsync<CInputManager>();

        nextSceneIndex = 0;
        scenes.Clear();
        // т.к. скрипты обучения размещены в сцене а не префабах
        scenes.Add(welcomeScene);
        scenes.Add(joystickMoveScene);
        scenes.Add(eatScene);
        scenes.Add(massScene);
        scenes.Add(splitVirusScene);
        scenes.Add(splitPlayerScene);
        scenes.Add(finishScene);
        tutorialAnalytics = new TutorialAnalytics();
        tutorialAnalytics.PrepareAnalytics(scenes.Count);

        if (SettingsManager.tutorialFirstStart)
            TutorialFadePanel.Instance.tutorialSkipButton.gameObject.SetActive(false);

        // Clears the first-start flag when the first scene finishes; later finishes find it
        // already false.
        SceneFinishHandler += () =>
        {
            if (SettingsManager.tutorialFirstStart)
            {
                SettingsManager.tutorialFirstStart = false;
            }
        };
    }

    private void Update()
    {
        if (nextSceneIndex == curSceneIndex)
            return;

        // Setting curSceneIndex first means each index starts once. The finish callback raises
        // nextSceneIndex, and the next frame starts that scene.
        curSceneIndex = nextSceneIndex;
        if (nextSceneIndex < scenes.Count)
        {
            var scene = scenes[nextSceneIndex];
            var startSceneTime = Time.time;
            scene.Setup(_inputManager, (next) =>
            {
                SceneFinishHandler();
                var endSceneTime = Time.time;
                var time = endSceneTime - startSceneTime;
                // curSceneIndex still holds this scene's index here, because Update moves it only
                // after nextSceneIndex changes below.
                tutorialAnalytics.SceneAnalytics(curSceneIndex, time);
                nextSceneIndex++;
                // Example: with the seven scenes added in Start, finishing index 6 gives 7, which
                // ends the tutorial even when next is true.
                if (!next || nextSceneIndex >= scenes.Count)
                {
                    TutorialFinishHandler();
                    gameObject.SetActive(false);
                }
            });
            scene.StartScene();

            SceneStartHandler();
        }
    }
}
