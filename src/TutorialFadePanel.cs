/*
 * Singleton overlay that shows one tutorial panel at a time and forwards its button and click
 * events to assignable actions. Awake registers Instance, centers the overlay and hides it, so the
 * object must start active or Instance stays null. The static Show methods hide every panel,
 * activate the requested one and reveal the overlay. Callers set the public Action fields, which
 * default to no-ops so an unset handler does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using UnityEngine.EventSystems;

public class TutorialFadePanel : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Raised for a pointer click on the overlay itself, apart from its buttons.
    /// </summary>
    public Action ClickHandler = () => { };

    public Action WelcomeNextButtonHandler = () => { };

    public Action TutorialSkipButtonHandler = () => { };

    public Action EatStartButtonHandler = () => { };

    public Action MassPanelOKButtonHandler = () => { };

    public Action PlayButtonClickHandler = () => { };

    public Action SplitVirusPanelOKButtonClickHandler = () => { };

    public Action SplitPlayerPanelOKButtonClickHandler = () => { };

    /// <summary>
    /// Set in Awake; every static method dereferences it, so none may run before this panel has
    /// awoken.
    /// </summary>
    public static TutorialFadePanel Instance { get; private set; }
    public Transform welcomePanel;
    public Transform joystickPanel;
    public Transform eatPanel;
    public Transform finishPanel;
    public Transform massPanel;
    public Transform virusSplitPanel;
    public Transform virusSplitWindowSwitch;
    public Transform virusSplitWindowEat;
    public Transform playerSplitPanel;
    public Transform playerSplitWindowSwitch;
    public Button tutorialSkipButton;
    /// <summary>
    /// Found in Start, which Unity runs only once the object is first active; because Awake
    /// deactivates it, InitPlayButton and DeinitPlayButton need the overlay to have been shown
    /// once.
    /// </summary>
    public Button PlayButton { get; private set; }

    void Awake()
    {
        Instance = this;
        GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        gameObject.SetActive(false);
        HideAllPanels();
    }

    void Start()
    {
        var buttons = GameStartPanel.Instance.GetComponentsInChildren<Button>(true);
        // First throws if no button under GameStartPanel carries the PlayButton tag; the true
        // argument includes inactive children in the search.
        PlayButton = buttons.First(button => button.CompareTag("PlayButton"));
        // The listener goes through PlayButtonClick, so reassigning PlayButtonClickHandler later
        // still takes effect.
        PlayButton.onClick.AddListener(PlayButtonClick);
    }

    public void InitPlayButton() => PlayButton.gameObject.OverlayOn(100);
    public void DeinitPlayButton() => PlayButton.gameObject.OverlayOff();
    void PlayButtonClick() => PlayButtonClickHandler();

    /// <summary>
    /// Covers all ten panel Transforms; a new panel must be added here or it stays visible when
    /// another one is shown.
    /// </summary>
    void HideAllPanels()
    {
        welcomePanel.gameObject.SetActive(false);
        joystickPanel.gameObject.SetActive(false);
        eatPanel.gameObject.SetActive(false);
        finishPanel.gameObject.SetActive(false);
        massPanel.gameObject.SetActive(false);
        virusSplitPanel.gameObject.SetActive(false);
        virusSplitWindowSwitch.gameObject.SetActive(false);
        virusSplitWindowEat.gameObject.SetActive(false);
        playerSplitPanel.gameObject.SetActive(false);
        playerSplitWindowSwitch.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the overlay with every panel hidden; it still receives pointer clicks for
    /// ClickHandler.
    /// </summary>
    public static void ShowEmpty()
    {
        Instance.HideAllPanels();
        Show();
    }

    public static void ShowPlayerSplitPanel()
    {
        Instance.HideAllPanels();
        Instance.playerSplitPanel.gameObject.SetActive(true);
        Show();
    }

    public static void ShowPlayerSplitWindowSwitch()
    {
        Instance.HideAllPanels();
        Instance.playerSplitWindowSwitch.gameObject.SetActive(true);
        Show();
    }

    public static void ShowVirusSplitPanel()
    {
        Instance.HideAllPanels();
        Instance.virusSplitPanel.gameObject.SetActive(true);
        Show();
    }

    public static void ShowVirusWindowSwitch()
    {
        Instance.HideAllPanels();
        Instance.virusSplitWindowSwitch.gameObject.SetActive(true);
        Show();
    }

    public static void ShowVirusWindowEat()
    {
        Instance.HideAllPanels();
        Instance.virusSplitWindowEat.gameObject.SetActive(true);
        Show();
    }

    public static void ShowEatPanel()
    {
        Instance.HideAllPanels();
        Instance.eatPanel.gameObject.SetActive(true);
        Show();
    }

    public static void ShowMassPanel()
    {
        Instance.HideAllPanels();
        Instance.massPanel.gameObject.SetActive(true);
        Show();
    }

    public static void ShowFinishPanel()
    {
        Instance.HideAllPanels();
        Instance.finishPanel.gameObject.SetActive(true);
        Show();
    }

    public static void ShowWelcomePanel()
    {
        Instance.HideAllPanels();
        Instance.welcomePanel.gameObject.SetActive(true);
        Show();
    }

    /// <summary>
    /// These public methods are targets for the panel buttons; each invokes its matching Action
    /// field.
    /// </summary>
    public void OnWelcomeNextButton()
    {
        WelcomeNextButtonHandler();
    }

    public void OnTutorialSkipButton()
    {
        TutorialSkipButtonHandler();
    }

    public void OnEatStartButton()
    {
        EatStartButtonHandler();
    }

    public void OnMassPanelOKButton()
    {
        MassPanelOKButtonHandler();
    }

    public void OnSplitVirusPanelOKButton()
    {
        SplitVirusPanelOKButtonClickHandler();
    }

    public void OnSplitPlayerPanelOKButton()
    {
        SplitPlayerPanelOKButtonClickHandler();
    }

    public static void ShowJoystickPanel()
    {
        Instance.HideAllPanels();
        Instance.joystickPanel.gameObject.SetActive(true);
        Show();
    }

    /// <summary>
    /// On the first show, activating the root also triggers Start, which looks up PlayButton.
    /// </summary>
    private static void Show()
    {
        Instance.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        Instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Implemented explicitly, so it is reachable only through the IPointerClickHandler interface
    /// the event system calls.
    /// </summary>
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        ClickHandler();
    }
}
