/*
 * Drives the main menu's start panel: its title, its nickname field, its play and spectate
 * buttons, and whether it is shown. Awake stores the singleton, locks the buttons and starts
 * polling the server list so the play button reads play or connect. Start waits for the game
 * manager contract, ties the panel's visibility to spectator mode, then may request the server
 * list. After that, global events steer it: server list states set the title or start a
 * connection, a finished room join unlocks the buttons, a disconnect locks them and shows the
 * panel, and tutorial events hide it or show it and fetch servers.
 */
using Battle.Manager;
using DG.Tweening;
using ExEvent;
using ExEvent.GameEvents;
using ExEvent.NetworkEvents;
using ExEvent.SocialEvents;
using ExEvent.TutorialEvents;
using WindowsEvents = ExEvent.WindowsEvents;
using Facebook.Unity;
using Managers;
using Network;
using Scriptable;
using TMPro;
using UI.Windows.SettingsWindow;
using UI.Windows.ShopWindow;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using Utils;
using Utils.Extensions;
using Object = UnityEngine.Object;

public class GameStartPanel : BasicWindow {
    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private TextMeshProUGUI _playButtonText;

    public InputField NickInput;
    public Button[] ControlButtons;

    /// <summary>
    /// Set in Awake; the static EnableControls and Hide go through it, so they need the panel to
    /// have woken first.
    /// </summary>
    public static GameStartPanel instance;
    public static GameStartPanel Instance => instance;

    /// <summary>
    /// The label state last written, so CheckPlayButton touches the text only when the need to
    /// reconnect changes.
    /// </summary>
    private bool playButtonActsLikeConnect = false;

    private CGameManager _gameManager;

    protected override void Awake() {
        instance = this;

        var id = SettingsManager.uniqueDeviceId;

        base.Awake();
        // The buttons stay locked until a RoomJoinEnd event unlocks them.
        EnableControls(false);
        RefreshNick();
        // First check one second after Awake, then every 0.2 seconds.
        InvokeRepeating(nameof(CheckPlayButton), 1.0f, 0.2f);
    }

    private async void Start() {
        // Bind runs first, so any server list request below waits for the game manager contract to
        // resolve.
        await Bind();
        
        // On WebGL the list is fetched unless a social platform is still getting ready; elsewhere
        // only once the tutorial is done. The social-auth and tutorial handlers below cover the
        // cases skipped here.
        if (ApplicationUtil.platform == RuntimePlatform.WebGLPlayer) {
            if (!SocialWebManager.IsSocial || SocialWebManager.IsReady)
                ServerListManager.GetInstance();
        } else {
            if (SettingsManager.Reactive.TutorialCompleted.Value) ServerListManager.GetInstance();
        }
    }

    private async UniTask Bind() {
        _gameManager = await App.Common.ResolveAsync<CGameManager>().GetAwaiter();

        // Entering spectator mode hides the panel, and leaving it shows the panel again.
        _gameManager.OnSpectator.Subscribe(spectator => {
            if (spectator)
                HideWindow();
            else
                ShowWindow();
        });
    }

    public void RefreshNick() {
        string nick = SettingsManager.nick;
        // A null nick leaves the field as it is; otherwise rich-text tags are stripped before
        // display.
        if (nick != null)
            NickInput.text = nick.StripRichTags();
    }

    public void OnNickChange() {
        string nickName = NickInput.text.StripRichTags();
        SettingsManager.nick = nickName;
        // The field is rewritten only when stripping shortened the text, so plain typing leaves it
        // untouched.
        if (nickName.Length < NickInput.text.Length)
            NickInput.text = nickName;
    }

    public void OnPlayClick() {
        // ClickPlay reports whether a reconnect is needed; if so, the click drops the connection
        // instead of requesting a game.
        bool reconnect = ServersListPanel.Instance.ClickPlay();
        if (!reconnect) {
            Play();
        }
        else {
            NetworkManager.Disconnect();
        }
    }

    public void CheckPlayButton() {
        bool reconnect = ServersListPanel.Instance.IsReconnectNeeded();
        // Polled, so the label is rewritten only when the state changes, not on every tick.
        if (reconnect != playButtonActsLikeConnect) {
            playButtonActsLikeConnect = reconnect;
            if (reconnect) {
                _playButtonText.text = Legacy_TranslationManager.GetTranslation("@Main_Connect");
            }
            else {
                _playButtonText.text = Legacy_TranslationManager.GetTranslation("@Main_Play");
            }
        }
    }

    private async void Play() {
        // Resolves the skins contract, then sends the current skin's id, a random material id and
        // the skin's world colour along with the typed nick.
        CSkinsManager skinManager = await App.Common.ResolveAsync<CSkinsManager>();
        PlayerSkinItem skinItem = SkinsManager.GetSkinResource(skinManager.Current.Value);
        int skinId = (int)skinItem.Skin;
        int matId = skinItem.GetRandomMaterialId();
        Color32 color = skinItem.GetWorldColor();
        NetworkManager.Instance.SendPacket(new RequestPlay(NickInput.text, skinId, matId, color));
    }

    public async void OnSpectrateClick() {
        // Uses _gameManager, which stays null until Bind has resolved it.
        _gameManager.Spectate.Execute();
    }

    public void OnRatingsClick() {
        AchievementManager.GetInstance().ShowScoreLeaderBoard();
    }

    public static void EnableControls(bool enable) {
        // Goes through the static instance, so every control button of the single panel changes
        // together.
        foreach (Button b in instance.ControlButtons) {
            b.interactable = enable;
        }
    }

    public void SetTitle(string title) {
        // A null title keeps the current text.
        if (title != null)
            _title.text = title;
    }

    public static void Hide(bool now = false) {
        instance.HideWindow(now);
    }

    public override void HideWindow(bool now = false) {
        // Raises the MainWindow closed event only when the panel was active, so repeated hides
        // report it once; ShowWindow does the same for opening.
        if (gameObject.activeSelf) WindowsEvents.WindowClosed.Call(WindowsEvents.WindowType.MainWindow);
        base.HideWindow(now);
    }

    public override void ShowWindow(bool now = false) {
        if (gameObject.activeSelf == false) WindowsEvents.WindowOpened.Call(WindowsEvents.WindowType.MainWindow);
        base.ShowWindow(now);
    }

    public async void SettingsClick() {
        CSettingsWindow window = await App.UI.ResolveWindow<CSettingsWindow>();
        window.Open();
    }

    public async void ShopClick() {
        CShopWindow window = await App.UI.ResolveWindow<CShopWindow>();
        window.Open();
    }

    [ExEventHandler(typeof(Loose))]
    void OnPlayerLoose(Loose e) {
        SetTitle("Try again! Room online: " + e.Online);
        ShowWindow();
    }

    [ExEventHandler(typeof(OnlineChanged), OnlyIfEnabled = true)]
    void OnlineChanged(OnlineChanged e) {
        SetTitle(string.Format(Legacy_TranslationManager.GetTranslation("@Misc_RoomOnline"), e.Online));
    }

    [ExEventHandler(typeof(RoomJoinStart))]
    void OnRoomJoined(BaseEvent e) {
        SetTitle("Connected. Loading playground...");
    }

    [ExEventHandler(typeof(ExEvent.GameEvents.RoomJoinEnd))]
    void OnRoomJoinEnd(ExEvent.GameEvents.RoomJoinEnd e) {
        SetTitle(string.Format(Legacy_TranslationManager.GetTranslation("@Misc_RoomOnline"), e.Online));
        // This is the only place that unlocks the play and spectate buttons.
        EnableControls(true);
    }

    [ExEventHandler(typeof(Disconnected))]
    void OnDisconnection(Disconnected e) {
        // Any disconnect locks the buttons and brings the panel back; the reason decides what
        // follows.
        EnableControls(false);
        ShowWindow();
        switch (e.Reason) {
            case DisconnectReason.CloseCalled:
            case DisconnectReason.Timeout:
                // On a close or a timeout, a server list request is scheduled with argument 0.
                ServerListManager.Instance.ScheduleRequest(0);
                break;

            case DisconnectReason.Disconnect:
                break;

            case DisconnectReason.NoNetworkConnection:
                // With no network, the markers stop and the desired server and room are reset to
                // -1.
                MarkerManager.instance.Stop();
                SettingsManager.desiredServer = -1;
                SettingsManager.desiredRoom = -1;
                break;

            default:
                Debug.LogWarning("GameStartPanel: Disconnected with unknown cause: " + e.Reason);
                break;
        }
    }

    [ExEventHandler(typeof(ServerList), OnlyIfEnabled = true)]
    void OnServerList(ServerList e) {
        switch (e.State) {
            case ServerListState.SUCCESS:
                // Success starts a connection only if no socket is active yet.
                if (!NetworkManager.SocketActive())
                    ServersHolder.ConnectToServer();
                break;

            case ServerListState.ERROR:
                // Errors and progress messages reach the title only while the client is not
                // connected and authed, so a joined game keeps its room title.
                if (!NetworkManager.ConnectedAndAuthed()) {
                    SetTitle("Error: " + e.Message + ", reconnect in " + ServerListManager.Instance.GetSeconds());
                }

                break;

            case ServerListState.NO_SERVERS:
                SetTitle("All servers offline, please try later");
                break;

            case ServerListState.PROGRESS:
                if (!NetworkManager.ConnectedAndAuthed()) SetTitle(e.Message);
                break;

            case ServerListState.PROGRESS_TEMP_ERROR:
                if (!NetworkManager.ConnectedAndAuthed()) SetTitle(e.Message);
                break;
        }
    }

    [ExEventHandler(typeof(SocialFinishedAuth))]
    void OnSocialFinished(BaseEvent e) {
        // Same rule as Start uses outside WebGL: the list is fetched only once the tutorial is
        // completed.
        if (SettingsManager.Reactive.TutorialCompleted.Value) ServerListManager.GetInstance();
    }
    
    [ExEventHandler(typeof(TutorialPlayScene))]
    [ExEventHandler(typeof(TutorialSkipped))]
    void OnTutorialFinished(BaseEvent e) {
        // Playing the tutorial's scene or skipping the tutorial shows the panel and fetches the
        // server list, whatever the completion flag says.
        ShowWindow();
        ServerListManager.GetInstance();
    }

    [ExEventHandler(typeof(TutorialStarted))]
    void OnTutorialStarted(BaseEvent e) {
        // Calls the base directly, so no MainWindow closed event is raised when the tutorial hides
        // the panel.
        base.HideWindow(true);
    }
}
