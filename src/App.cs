using System;
using System.Collections.Generic;
using System.Reflection;
using Battle.CellsControllers;
using Battle.Manager;
using Battle.Skins;
using Managers;
using MiriZa.SDK.Localization;
using MiriZa.SDK.Pooling;
using Red;
using RedExtension;
using Scriptable;
using TMPro;
using UI.Controls;
using UI.Core;
using UI.Core.Extensions;
using UI.Windows;
using UI.Windows.ButtonsWindow;
using UI.Windows.ChatWindow;
using UI.Windows.GameControlsWindow;
using UI.Windows.LeaderboardWindow;
using UI.Windows.Ping;
using UI.Windows.Popups;
using UI.Windows.SettingsWindow;
using UI.Windows.ShopWindow;
using UI.Windows.ShopWindow.Shop;
using UnityEngine;
using UnityEngine.ApiProxy;
using UnityEngine.UI;
using static Pooling.ProjectPools;
using Object = UnityEngine.Object;

public static class App {
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void BeforeSceneLoad() {
        // The static constructor registers CSettings, which several Awakes resolve synchronously.
        _ = SettingsManager.Reactive;
    }

    /// <summary>
    /// Builds the scene the code expects (there are no scene files): each object is made inactive,
    /// given what the inspector would have set, then activated, in the order the Awakes need.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void AfterSceneLoad() {
        Social();
        var (uiCamera, battleCamera) = Cameras();
        var flags = FlagDatabase();
        Core(battleCamera);
        // The root canvas holds the UI manager (registered in its Awake) and every window and panel.
        var canvas = Make("Canvas", null, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster), typeof(UIManager));
        canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
        canvas.GetComponent<Canvas>().worldCamera = uiCamera;
        canvas.SetActive(true);
        Windows(canvas.transform, flags);
        Board(canvas.transform, uiCamera, battleCamera);
        Menu(canvas.transform, flags);
        TutorialScene(canvas.transform, battleCamera);
    }

    /// <summary>
    /// Separate containers keep the dependencies for network, input, common services and UI windows
    /// apart.
    /// </summary>
    public static readonly RContainer Network = new RContainer();

    ///<summary>Ввод.</summary>
    public static readonly RContainer Input = new RContainer();

    ///<summary>Эвенты, разрешения приложения и тд.</summary>
    public static readonly RContainer Common = new RContainer();

    ///<summary>UI окна каждого уровня роутера.</summary>
    public static readonly RContainerUI UI = new RContainerUI();

    // VKUnity comes before AccountManager (it looks it up), PurchaseManager before the shop items.
    private static void Social() {
        foreach (var type in new[] {typeof(VKUnity), typeof(AccountManager), typeof(AchievementManager),
                     typeof(PurchaseManager), typeof(VideoAdsManager)})
            Add(type.Name, null, type);
    }

    private static (Camera ui, Camera battle) Cameras() {
        var battle = Add("BattleCamera", null, typeof(Camera), typeof(CameraWorldRaycaster)).GetComponent<Camera>();
        battle.tag = "MainCamera";
        battle.transform.position = new Vector3(0, 0, -10);
        // The UI camera draws only the UI layer; parked off the board, it never counts a cell as seen.
        var ui = Add("UICamera", null, typeof(Camera)).GetComponent<Camera>();
        ui.cullingMask = 1 << LayerMask.NameToLayer("UI");
        ui.transform.position = new Vector3(100000, 100000, -10);
        Put<CameraManager>("CameraManager", null, ("_uiCamera", ui), ("_battleCamera", battle));
        return (ui, battle);
    }

    private static void Core(Camera battleCamera) {
        foreach (var type in new[] {typeof(NetworkManager), typeof(GameManager), typeof(MonoBehaviourUpdateManager)})
            Add(type.Name, null, type);
        Pools();
        var board = Make("GameBoard", null, typeof(GameBoardBase), typeof(GameBoard));
        var background = Add("Background", board.transform, typeof(MeshRenderer));
        var boardBase = board.GetComponent<GameBoardBase>();
        Set(boardBase, "battleCamera", battleCamera);
        Set(boardBase, "_skinsDatabase", SkinsDatabase());
        Set(boardBase, "background", background);
        board.SetActive(true);
        var backgrounds = new Dictionary<Back, Material>();
        foreach (var back in Values<Back>()) backgrounds[back] = new Material((Shader) null) {name = back.ToString()};
        Put<BackgroundManager>("BackgroundManager", null, ("_backRenderer", background.GetComponent<MeshRenderer>()),
            ("_backgrounds", backgrounds));
        foreach (var type in new[] {typeof(FoodManager), typeof(SkinsManager), typeof(InputManager), typeof(MouseInputManager)})
            Add(type.Name, null, type);
    }

    // Each pool keeps an inactive template (the prefab) and its copies under the PoolsManager.
    private static void Pools() {
        var manager = Make("PoolsManager", null, typeof(PoolsManager));
        var root = manager.transform;
        var food = Make("Food", root, typeof(Food)).GetComponent<Food>();
        Set(food, "_foodSprites", new[] {Sprite("food_0"), Sprite("food_1"), Sprite("food_2")});
        Set(manager.GetComponent<PoolsManager>(), "_pools", new IPool[] {
            Pool(new FoodPool(), food, root),
            Pool(new PlayerPool(), Cell<PlayerController>("Player", root), root),
            Pool(new VirusPool(), Cell<VirusController>("Virus", root), root),
            Pool(new MassPool(), Make("Mass", root, typeof(MassController)).GetComponent<MassController>(), root)
        });
        manager.SetActive(true);
    }

    private static IPool Pool(IPool pool, Component prefab, Transform root) {
        Engine.SetField(pool, "_prefab", prefab);
        Engine.SetField(pool, "_transform", root);
        return pool;
    }

    // A deformable cell: body and collider on the root, the drawn circle (a mesh with one centre
    // vertex and a ring) on the child the loader made for the CellRenderer.
    private static T Cell<T>(string name, Transform parent) where T : RigidBodyMovementCell {
        var go = Make(name, parent, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(T));
        var graphics = go.GetComponentInChildren<CellRenderer>(true).gameObject;
        graphics.name = "Graphics";
        var ring = new Vector3[17];
        for (var i = 1; i < ring.Length; i++) {
            var angle = 2 * Mathf.PI * (i - 1) / (ring.Length - 1);
            ring[i] = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * 0.5f;
        }
        graphics.AddComponent<MeshFilter>().mesh = new Mesh {vertices = ring};
        var cell = go.GetComponent<T>();
        Set(cell, "_cellGraphics", graphics.GetComponent<MeshRenderer>());
        var texts = (Transform) Read(cell, "_texts");
        foreach (var text in go.GetComponentsInChildren<TextMesh>(true)) text.transform.SetParent(texts, false);
        return cell;
    }

    private static SkinsDatabase SkinsDatabase() {
        var database = ScriptableObject.CreateInstance<SkinsDatabase>();
        Engine.SetField(database, "_playerSkins", Resources.LoadAll<PlayerSkinItem>("Databases/PlayerSkins"));
        Engine.SetField(database, "_massSkins", Array.ConvertAll(Values<MassSkin>(), skin => {
            var item = ScriptableObject.CreateInstance<MassSkinItem>();
            Engine.SetField(item, "_skin", skin);
            Engine.SetField(item, "_worldSprite", Sprite(skin.ToString()));
            return item;
        }));
        return database;
    }

    private static CountryFlagDatabase FlagDatabase() {
        var database = ScriptableObject.CreateInstance<CountryFlagDatabase>();
        var flags = Array.ConvertAll(Values<ClusterType>(), cluster =>
            new CountryFlagDatabase.FlagEntry {Name = cluster.ToString(), Cluster = cluster, FlagSprite = Sprite(cluster + "_flag")});
        Engine.SetField(database, "_flagsWithBorder", flags);
        Engine.SetField(database, "_flagsWithoutBorder", flags);
        return database;
    }

    // What lives on the board's side of the canvas: touch input, coins, friend markers, emoticons.
    private static void Board(Transform canvas, Camera uiCamera, Camera battleCamera) {
        Put<TouchManager>(Make("Touch", canvas, typeof(NonDrawingGraphics), typeof(TouchManager)), ("BoardCamera", battleCamera));
        var coins = Make("CoinsManager", canvas, typeof(CoinsManager));
        Put<CoinsManager>(coins, ("coinPrefab", Make("Coin", coins.transform, typeof(Image))), ("BattleCamera", battleCamera),
            ("UICamera", uiCamera));
        Put<MarkerManager>("MarkerManager", canvas, ("BattleCamera", battleCamera), ("UICamera", uiCamera));
        var emoticons = Make("EmoticonPanel", canvas, typeof(EmoticonPanel));
        foreach (var skin in Values<MassSkin>()) {
            var icon = Add(skin.ToString(), emoticons.transform, typeof(Image), typeof(EmoticonIcon));
            Engine.SetField(icon.GetComponent<EmoticonIcon>(), "_skin", skin);
        }
        emoticons.SetActive(true);
    }

    // One window per presenter under the UI manager: UICanvas, a CanvasGroup, its animator, the presenter.
    private static void Windows(Transform manager, CountryFlagDatabase flags) {
        Window<CommonPopupWindow>(manager).gameObject.SetActive(true);
        Hud<ButtonsWindow>(manager).gameObject.SetActive(true);
        var fps = Hud<FpsWindow>(manager);
        fps.GetComponentInChildren<Fps>(true).gameObject.AddComponent<TextMeshProUGUI>();
        fps.gameObject.SetActive(true);

        var leaderboard = Hud<LeaderboardWindow>(manager);
        leaderboard.GetComponentInChildren<LeaderboardPanel>(true).closeButton.gameObject.AddComponent<Image>();
        var teams = leaderboard.GetComponentInChildren<TeamsIndicator>(true);
        teams.teams = new Image[3];
        for (var i = 0; i < teams.teams.Length; i++)
            teams.teams[i] = Add("Team" + i, teams.transform, typeof(Image)).GetComponent<Image>();
        leaderboard.gameObject.SetActive(true);
        // The window's Awake hides the panel until a room; woken here, its statics serve a disconnect before that.
        leaderboard.GetComponentInChildren<LeaderboardPanel>(true).gameObject.SetActive(true);

        var controls = Hud<GameControlsWindow>(manager);
        var joystick = controls.GetComponentInChildren<Joystick>(true);
        joystick.Back.tag = "Joystick";
        var split = controls.GetComponentInChildren<SplitButton>(true);
        split.tag = "SplitButton";
        split.gameObject.AddComponent<Image>();
        // Over the whole screen: the joystick bottom left, split and feed bottom right (swapping mirrors them).
        ((RectTransform) controls.transform).Stretch();
        ((RectTransform) joystick.transform).Stretch();
        Corner(joystick.Back.rectTransform, 150);
        Corner((RectTransform) split.transform, -150);
        Corner((RectTransform) controls.GetComponentInChildren<FeedButton>(true).transform, -300);
        controls.gameObject.SetActive(true);

        Window<FriendRequestPopupWindow>(manager).gameObject.SetActive(true);
        Window<AccountMergePopupWindow>(manager).gameObject.SetActive(true);
        var request = Window<PlayerRequestPopupWindow>(manager, typeof(PlayerRequestAnimator));
        Set(request.GetComponent<PlayerRequestAnimator>(), "_closeOnAwake", true);
        request.gameObject.SetActive(true);

        SettingsWindow(manager);
        ShopWindow(manager);

        var friendsWindow = Window<FriendsWindow>(manager);
        var friends = (FriendsTabManager) Read(friendsWindow, "_tabManager");
        Tabs<FriendTab, FriendTab.TabType>(friends, "Type");
        var entry = (FriendWindowEntry) Read(friends, "_friendEntryTemplate");
        Set(entry, "_flagDatabase", flags);
        // The tag's input shows only while the tag is edited.
        ((Component) Read(entry, "_tagInput")).gameObject.SetActive(false);
        friendsWindow.gameObject.SetActive(true);

        var clanWindow = Window<ClanWindow>(manager);
        var clan = clanWindow.ClanTabManager;
        Tabs<ClanTab, ClanTab.TabType>(clan, "Type");
        var page = clan.ClanPage.AddComponent<ClanPageUI>();
        // The clan's texts, buttons and members are on MyClanPage, the dissolve line's text and cancel on DissolveInfo,
        // the form's fields on CreateFormPage; the description's input shows only while the leader edits it.
        void Move(GameObject to, params string[] fields) {
            foreach (var field in fields) {
                var child = Read(page, field);
                (child as GameObject ?? ((Component) child).gameObject).transform.SetParent(to.transform, false);
            }
        }
        Move(page.MyClanPage, "_clanMemberTemplate", "clanShortName", "clanLongName", "description", "descriptionInput", "place",
            "rating", "members", "DissolveButton", "LeaveButton", "DissolveInfo", "_clanMembersRoot");
        Move(page.DissolveInfo, "DissolveText", "DissolveCancel");
        Move(page.CreateFormPage, "InputName", "InputTag", "InputDesc");
        page.descriptionInput.gameObject.SetActive(false);
        var ratings = clan.RatingsPage.AddComponent<ClansRatingsPageUI>();
        Set(ratings, "_ratingTypeButtons", Array.ConvertAll(Values<ClanRatingsType>(),
            type => Add(type.ToString(), ratings.transform, typeof(Button))));
        clan.RatingsPage.SetActive(false);
        clan.LoadingPage.SetActive(false);
        // Left inactive: it wakes at its first opening, when the login has told whether the player has a clan to load.

        var chat = Window<ChatWindow>(manager, typeof(ChatCanvasAnimator));
        var rooms = Add("Rooms", chat.transform);
        foreach (var cluster in new[] {ClusterType.eu, ClusterType.en, ClusterType.ru}) {
            var room = Add(cluster.ToString(), rooms.transform, typeof(Image), typeof(ChatRoomSelector));
            Engine.SetField(room.GetComponent<ChatRoomSelector>(), "_cluster", cluster);
        }
        chat.gameObject.SetActive(true);
    }

    // A control 150 up from the bottom, x from the left edge if positive, else from the right.
    private static void Corner(RectTransform control, float x) {
        control.anchorMin = control.anchorMax = x > 0 ? Vector2.zero : Vector2.right;
        control.anchoredPosition = new Vector2(x, 150);
    }

    private static void SettingsWindow(Transform manager) {
        var window = Window<SettingsWindow>(manager);
        var tabs = (SettingsTabManager) Read(window, "_settingsTabManager");
        Tabs<SettingsTab, SettingsTabType>(tabs, "Type");
        tabs.MainPage.AddComponent<SettingsMainTab>();
        var account = tabs.AccountPage.AddComponent<SettingsAccountUI>();
        account.panelProccess.gameObject.SetActive(false);
        account.progressText.transform.SetParent(account.panelProccess, false);
        foreach (var row in new[] {typeof(SettingsFacebookAccountUI), typeof(SettingsVKAccountUI), typeof(SettingsGooglePlayAccountUI),
                     typeof(SettingsTwitterAccountUI), typeof(SettingsAppleGameCenterAccountUI)})
            Add(row.Name, account.panelAccounts, row);
        // The player id and the version are on the About page, the account level on the Account page.
        foreach (var (field, page) in new[] {("_deviceId", tabs.AboutPage), ("_appVersion", tabs.AboutPage), ("_accountLevel", tabs.AccountPage)})
            ((Component) Read(window, field)).transform.SetParent(page.transform, false);
        var languages = (List<LanguageButton>) Read(window, "_langs");
        foreach (var language in Values<TranslationLanguage>()) {
            var button = Add(language.ToString(), window.transform, typeof(Image), typeof(LanguageButton)).GetComponent<LanguageButton>();
            button.langId = language;
            languages.Add(button);
        }
        // Left inactive: it wakes at its first opening.
    }

    private static void ShopWindow(Transform manager) {
        var window = Window<ShopWindow>(manager);
        var tabs = (ShopTabManager) Read(window, "_tabManager");
        Tabs<ShopTab, ShopTab.ShopTabType>(tabs, "Type");
        // The skins panel is the Skins tab's page; a skin's lock and selection images are its own children.
        var skins = ((Component) Read(window, "_skinsPanel")).transform;
        skins.SetParent(tabs.SkinsPage.transform, false);
        foreach (var skin in Resources.LoadAll<PlayerSkinItem>("Databases/PlayerSkins"))
            Set(Add(skin.name, skins, typeof(SkinSettings)).GetComponent<SkinSettings>(), "_resource", skin);
        foreach (var back in Values<Back>()) {
            var settings = Add(back.ToString(), skins, typeof(Image), typeof(BackSettings)).GetComponent<BackSettings>();
            settings.backType = back;
            settings.material = new Material((Shader) null) {name = back.ToString()};
        }
        foreach (var smile in Values<MassSkin>())
            if (smile != MassSkin.Default) Item<SkinShopItem>(tabs.SmilesPage, smile.ToString(), ("skin", smile));
        foreach (var boost in Values<BoostType>()) Item<BoostShopItem>(tabs.BoostsPage, boost.ToString(), ("boostType", boost));
        foreach (var pack in Values<CoinsShopType>()) Item<CoinsShopItem>(tabs.CoinsPage, pack.ToString(), ("type", pack));
        Item<VideoShopItem>(tabs.CoinsPage, "Video");
        // Awake from the load, so its items weigh the login's coins against their prices; it sleeps while closed.
        window.gameObject.SetActive(true);
    }

    private static void Item<T>(GameObject page, string name, params (string field, object value)[] fields) where T : ShopItem {
        var item = Add(name, page.transform, typeof(T)).GetComponent<T>();
        foreach (var (field, value) in fields) Engine.SetField(item, field, value);
    }

    // The main menu: the start panel, the server list, level, loading and info panels.
    private static void Menu(Transform canvas, CountryFlagDatabase flags) {
        var start = Make("GameStartPanel", canvas, typeof(GameStartPanel)).GetComponent<GameStartPanel>();
        var play = Add("PlayButton", start.transform, typeof(Image), typeof(Button));
        play.tag = "PlayButton";
        var label = Add("Label", play.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        label.text = Legacy_TranslationManager.GetTranslation("@Main_Play");
        Set(start, "_playButtonText", label);
        var spectate = Add("SpectateButton", start.transform, typeof(Image), typeof(Button));
        start.ControlButtons = new[] {play.GetComponent<Button>(), spectate.GetComponent<Button>()};
        var links = Add("SocialLinks", start.transform);
        foreach (var network in Values<SocialLinkButton.Type>()) {
            var link = Add(network.ToString(), links.transform, typeof(Image), typeof(SocialLinkButton));
            Engine.SetField(link.GetComponent<SocialLinkButton>(), "_type", network);
        }

        // The server list is part of the start panel: it hides with it (tutorial, battle).
        var servers = Make("ServersListPanel", start.transform, typeof(ServersListPanel)).GetComponent<ServersListPanel>();
        // The Tutorial tab is hidden in the scene; the list shows or hides the others by their rooms.
        Tabs<ServerTab, RoomType>(servers, "roomType")[(int) RoomType.Tutorial].gameObject.SetActive(false);
        var line = (ServerLine) Read(servers, "_serverLineTemplate");
        line.gameObject.AddComponent<Image>();
        Set(line, "_flagDatabase", flags);
        line.SelectedColor = new Color(0f, 1f, 0f);
        line.DefaultColor = Color.white;
        servers.gameObject.SetActive(true);
        start.gameObject.SetActive(true);

        Add("LevelPanelUI", canvas, typeof(LevelPanelUI));
        Add("LoadingPopup", canvas, typeof(LoadingPopup));
        Add("InfoMessage", canvas, typeof(TextMeshProUGUI), typeof(InfoMessage));
    }

    // The tutorial: its board and loader, the seven steps (made as children of Tutorial for its
    // fields), the fade panel with its ten panels, the finger and the click warning.
    private static void TutorialScene(Transform canvas, Camera battleCamera) {
        var overlay = Add("OverlayCamera", battleCamera.transform, typeof(Camera));
        overlay.GetComponent<Camera>().cullingMask = 1 << LayerMask.NameToLayer("TutorialOverlay");
        overlay.SetActive(false);
        var board = Put<GameBoardTutorial>("GameBoardTutorial", null, ("cameraOverlay", overlay.GetComponent<Camera>()));
        Put<TutorialLoader>("TutorialLoader", null, ("_tutorial", board));
        Add("Tutorial", null, typeof(Tutorial));
        Add("TutorialFadePanel", canvas, typeof(NonDrawingGraphics), typeof(TutorialFadePanel));
        Add("TutorialFinger", canvas, typeof(Canvas), typeof(Image), typeof(TutorialFinger));
        Add("TutorialClickWarning", canvas, typeof(Image), typeof(TutorialClickWarning));
    }

    private static T Window<T>(Transform manager, Type animator = null) where T : MonoBehaviour {
        return Make(typeof(T).Name, manager, typeof(UICanvas), typeof(CanvasGroup), animator ?? typeof(CanvasAnimator), typeof(T))
            .GetComponent<T>();
    }

    // A window always on screen: it neither dims what is under it nor counts as an open window.
    private static T Hud<T>(Transform manager) where T : MonoBehaviour {
        var window = Window<T>(manager);
        Set(window.GetComponent<CanvasAnimator>(), "_requestShadow", false);
        return window;
    }

    // One tab per enum value under TabsRoot, each with the Image that Tab.Select paints; the first
    // is the default tab.
    private static TTab[] Tabs<TTab, TValue>(TabManager manager, string typeField) where TTab : Tab {
        return Array.ConvertAll(Values<TValue>(), value => {
            var tab = Add(value.ToString(), manager.TabsRoot.transform, typeof(Image), typeof(TTab)).GetComponent<TTab>();
            Engine.SetField(tab, typeField, value);
            Set(tab, "text", null);
            if (manager.DefaultTab == null) manager.DefaultTab = tab;
            return tab;
        });
    }

    // A new object, inactive so that nothing wakes before the caller has set what Awake reads.
    private static GameObject Make(string name, Transform parent, params Type[] components) {
        var go = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    private static GameObject Add(string name, Transform parent, params Type[] components) {
        var go = Make(name, parent, components);
        go.SetActive(true);
        return go;
    }

    // The component on its own object, its inspector values set before it wakes.
    private static T Put<T>(string name, Transform parent, params (string field, object value)[] fields) where T : Component {
        return Put<T>(Make(name, parent, typeof(T)), fields);
    }

    private static T Put<T>(GameObject inactive, params (string field, object value)[] fields) where T : Component {
        var component = inactive.GetComponent<T>();
        foreach (var (field, value) in fields) Set(component, field, value);
        inactive.SetActive(true);
        return component;
    }

    // Sets a serialized field as the inspector would; a child the loader made to fill it goes away.
    private static void Set(Component target, string field, object value) {
        var filled = Read(target, field);
        Engine.SetField(target, field, value);
        var made = filled as GameObject ?? (filled as Component)?.gameObject;
        var given = value as GameObject ?? (value as Component)?.gameObject;
        if (made != null && made != given && made.transform.parent == target.transform) Object.DestroyImmediate(made);
    }

    private static object Read(object target, string field) {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var type = target.GetType(); type != null; type = type.BaseType) {
            var info = type.GetField(field, flags);
            if (info != null) return info.GetValue(target);
        }
        return null;
    }

    private static T[] Values<T>() => (T[]) Enum.GetValues(typeof(T));

    private static Sprite Sprite(string name) {
        var sprite = UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
}
