using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Battle.CellsControllers;
using Managers;
using MiriZa.SDK.Pooling;
using UnityEngine;
using Xunit;
using static Pooling.ProjectPools;

/// <summary>Issue: the tutorial. The jobs run the server stand-in and a player; the rules call the tutorial board.</summary>
public class TutorialTests : IClassFixture<TutorialTests.Runs>, System.IDisposable
{
    const string Steps = "show TutorialFadePanel\nshow TutorialFinger\n";

    // Welcome, the joystick, eating to 100 (the food rings the cell: a square round it), the shot mass
    // (it lands 28-37 to the right: across and up and down), then the split-virus panel's OK.
    const string ToVirusSplit = "wait 2\nshow TutorialFadePanel\ncall TutorialFadePanel OnWelcomeNextButton\nwait 0.5\n" + Steps +
        "call TutorialFinger get_position\ndrag joystick 100 0\nwait 0.5\n" + Steps + "wait 2.5\n" + Steps + "call TutorialFadePanel OnEatStartButton\nwait 1.5\n" +
        "drag joystick 100 0\nwait 1.2\ndrag joystick 0 100\nwait 1.2\ndrag joystick -100 0\nwait 2.4\ndrag joystick 0 -100\nwait 2.4\n" +
        "drag joystick 100 0\nwait 2.4\ndrag joystick 0 100\nwait 1.2\n" + Steps + "call TutorialFadePanel OnMassPanelOKButton\nwait 4.2\n" +
        "drag joystick 100 0\nwait 2.13\ndrag joystick 0 100\nwait 1.33\ndrag joystick 0 -100\nwait 2.5\n" + Steps +
        "call TutorialFadePanel OnSplitVirusPanelOKButton\nwait 0.3\n" + Steps;

    // The split button switches to shooting; double taps right of the cell shoot at the virus, which
    // bursts the other cell into pieces 13-15 round (50, 0): along to the middle piece, then a square round it.
    // Then the split toward the smaller cell on the right, and Play.
    const string ToPlay = "click splitButtonButton\nwait 0.3\n" + Steps + "click Touch 1200 360\nclick Touch 1200 360\n" +
        "click Touch 1200 360\nclick Touch 1200 360\nclick Touch 1200 360\nwait 1.5\n" + Steps +
        "drag joystick 100 0\nwait 3.4\ndrag joystick 0 -100\nwait 0.93\ndrag joystick 100 0\nwait 0.93\ndrag joystick 0 100\nwait 1.87\n" +
        "drag joystick -100 0\nwait 1.87\ndrag joystick 0 -100\nwait 1.87\ndrag joystick 100 0\nwait 1.4\n" + Steps +
        "call TutorialFadePanel OnSplitPlayerPanelOKButton\nwait 0.3\n" + Steps +
        "click splitButtonButton\nclick Touch 1200 360\nclick Touch 1200 360\nwait 2\n" + Steps + "wait 2\nshow PlayButton\n";

    // What each "show TutorialFadePanel" found: the panel shown, or "-" when the overlay was hidden;
    // a "+" when the finger shown next was up.
    static string Shown(string output) => string.Join(" ", Regex.Matches(output,
        @"> show TutorialFadePanel\n(?:TutorialFadePanel\n  (\w+)|error[^\n]*)\n(?:  tutorialSkipButton[^\n]*\n)?(?:> show TutorialFinger\n(TutorialFinger)?)?")
        .Select(m => (m.Groups[1].Success ? m.Groups[1].Value : "-") + (m.Groups[2].Success ? "+" : "")));

    static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    // Both jobs' players at once: one plays the tutorial to its end and starts again; the other, not on its
    // first start (so the skip button shows), skips in the split-virus step and plays on a small board full of food.
    public sealed class Runs : System.IDisposable
    {
        readonly GameRun _finish = new GameRun(), _skip = new GameRun("--board 100");
        public readonly string Finished, SecondStart, Skipped, SkipPrefs;
        public readonly double SkipSeconds;

        public Runs()
        {
            _skip.Prefs("p", "{\"ints\":{\"TutorialFirstStart\":0}}");
            var clock = System.Diagnostics.Stopwatch.StartNew();
            var skip = _skip.StartPlayer("p", ToVirusSplit + "call TutorialFadePanel OnTutorialSkipButton\nwait 3\n" + Steps +
                "show GameControlsWindow\ncall GameStartPanel OnPlayClick\nwait 1\ndrag joystick 100 0\nwait 2\ndrag joystick 0 100\nwait 2\n" +
                "drag joystick -100 0\nwait 2\nclick splitButtonButton\nclick Touch 1200 360\nclick Touch 1200 360\nwait 0.5\nshow PoolsManager\n" +
                "click splitButtonButton\nclick Touch 1200 360\nclick Touch 1200 360\nwait 0.5\nshow PoolsManager\nquit\n");
            var skipped = System.Threading.Tasks.Task.Run(() => (GameRun.Output(skip), clock.Elapsed.TotalSeconds));
            Finished = _finish.Play("p", ToVirusSplit + ToPlay + "click PlayButton\ncall GameStartPanel OnPlayClick\nwait 2\n" + Steps +
                "show GameStartPanel\nshow GameControlsWindow/joystick\nquit\n");
            SecondStart = _finish.Play("p", "wait 4\nshow TutorialFadePanel\nshow PlayButton\nquit\n");
            (Skipped, SkipSeconds) = skipped.Result;
            SkipPrefs = System.IO.File.ReadAllText(System.IO.Path.Combine(skip.StartInfo.WorkingDirectory, "PlayerPrefs.json"));
        }

        public void Dispose()
        {
            _finish.Dispose();
            _skip.Dispose();
        }
    }

    readonly Runs _runs;

    public TutorialTests(Runs runs) => _runs = runs;

    [Fact]
    public void TheSevenStepsEndOnWhatEndsThemAndPlayEndsTheTutorialForGood()
    {
        var output = _runs.Finished;
        Assert.Equal("welcomePanel joystickPanel+ - eatPanel massPanel virusSplitPanel virusSplitWindowSwitch+ - virusSplitWindowEat " +
                     "playerSplitPanel playerSplitWindowSwitch+ finishPanel+ -", Shown(output));
        // The finger points up at the stick, 150 from the left.
        Assert.Contains("> call TutorialFinger get_position\n(150.00, ", output);
        Assert.Contains("> show PlayButton\nPlayButton [button]", output);
        Assert.Equal(1, Count(output, "Player ID:"));
        Assert.Contains("error: GameStartPanel is not active", output);
        Assert.Contains("GameControlsWindow/joystick\njoystick", output);

        Assert.Equal("-", Shown(_runs.SecondStart));
        Assert.Contains("PlayButton [button]\n  Label \"Play\"", _runs.SecondStart);
    }

    [Fact]
    public void ASkipInASplitStepEndsTheTutorialOnceAndSplitAndFeedThenWorkInBattle()
    {
        var output = _runs.Skipped;
        Assert.EndsWith("virusSplitWindowSwitch+ -", Shown(output));
        Assert.Contains("tutorialSkipButton [button]", output);
        Assert.Equal(1, Count(output, "Player ID:"));
        // The controls stay closed in the menu once the tutorial is done.
        Assert.Contains("> show GameControlsWindow\nerror: GameControlsWindow is not active\n> call", output);
        Assert.DoesNotContain("Exception", output);
        // Feed, then split (the button switches back to it).
        var shows = output.Split("> show PoolsManager");
        Assert.Contains("Mass(Clone)", shows[1]);
        Assert.Equal(2, Count(shows[2], "  MassText "));

        // The tutorial's time, kept for analytics, counts each step once.
        Assert.Contains("\"TutorialComplete\": 1", _runs.SkipPrefs);
        Assert.InRange(float.Parse(Regex.Match(_runs.SkipPrefs, "TutorialAnalyticsTotalTime\": ([0-9.]+)").Groups[1].Value,
            System.Globalization.CultureInfo.InvariantCulture), 20, _runs.SkipSeconds);
    }

    static PoolsManager _pools;
    GameBoardTutorial _board;

    // The tutorial board on an inactive object (its Start never runs), with the scene's pools.
    GameBoardTutorial Board()
    {
        _ = SettingsManager.Reactive;
        if (_pools == null)
        {
            if (PoolsManager.Instance == null)
                Invoke("Pools");
            // The skins that SkinsManager.Start caches, and the skins database that GameBoardBase holds.
            var skins = (System.Collections.IDictionary) typeof(SkinsManager).GetField("CachedResources", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var item in Resources.LoadAll<Scriptable.PlayerSkinItem>("Databases/PlayerSkins"))
                skins[(int) item.Skin] = item;
            if (GameBoardBase.instance == null)
            {
                var holder = new GameObject("GameBoardBase");
                holder.SetActive(false);
                GameBoardBase.instance = holder.AddComponent<GameBoardBase>();
                Engine.SetField(GameBoardBase.instance, "_skinsDatabase", Invoke("SkinsDatabase"));
            }
            _pools = PoolsManager.Instance;
        }
        var go = new GameObject("TutorialRules");
        go.SetActive(false);
        var board = go.AddComponent<GameBoardTutorial>();
        Engine.SetField(board, "_playerPool", _pools.FindPool<PlayerPool>());
        Engine.SetField(board, "_massPool", _pools.FindPool<MassPool>());
        Engine.SetField(board, "_virusPool", _pools.FindPool<VirusPool>());
        return _board = board;
    }

    // The cells go back to their pools.
    public void Dispose()
    {
        foreach (var cell in _board?.GetAllCells().ToList() ?? new System.Collections.Generic.List<ICell>())
            cell.HideAndDestroy(true);
    }

    static object Invoke(string appMethod) => typeof(App).GetMethod(appMethod, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

    static void Collide(GameBoardTutorial board) =>
        typeof(GameBoardTutorial).GetMethod("CheckCollision", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(board, null);

    static int[] Masses<T>(GameBoardTutorial board) where T : ICell =>
        board.GetAllCells().OfType<T>().Select(c => c.Mass).OrderBy(m => m).ToArray();

    [Fact]
    public void TheBiggerCellEatsWhatItCoversButNotAnEqualCellItsOwnPartsOrAFreshShot()
    {
        var board = Board();
        var me = board.MakeMe(120, Vector3.zero);
        board.MakeActor(100, new Vector2(3, 0), board.actorDefaultSkin);
        board.MakeActor(150, new Vector2(50, 0), board.actorDefaultSkin);
        board.MakeActor(150, new Vector2(52, 0), board.actorDefaultSkin);
        board.MakeMass(15, new Vector2(-2, 0), Vector2.zero, new Battle.Skins.MassSkinData(Battle.Skins.MassSkin.Default, Color.white));
        Collide(board);
        Assert.Equal(new[] { 150, 150, 235 }, Masses<PlayerController>(board));
        Assert.Empty(Masses<MassController>(board));

        board.Split(me, new Vector2(0, 10));
        board.ShootMass(me, new Vector2(10, 0));
        Collide(board);
        Assert.Equal(new[] { 97, 108, 150, 150 }, Masses<PlayerController>(board));
        Assert.Equal(new[] { 15, 15 }, Masses<MassController>(board));

        // Food reaches the board through ObjectEater: 5 a piece, until Free (the tutorial's end) unhooks it.
        ObjectEater.Instance.EatObjectHandler += (ObjectEater.EatObject) System.Delegate.CreateDelegate(typeof(ObjectEater.EatObject), board, "OnEatObject");
        ObjectEater.Instance.DoEatObject(me.Parts[0], null);
        board.Free();
        ObjectEater.Instance.DoEatObject(me.Parts[0], null);
        Assert.Equal(new[] { 97, 113, 150, 150 }, Masses<PlayerController>(board));
    }

    [Fact]
    public void AVirusBurstsACellOver150IntoFiveSharesAndSplitsItselfWhenFedTo150()
    {
        var board = Board();
        PlayerController burst = null;
        board.PlayerVirusCollisionHandler += (cell, virus) => burst = cell;
        var big = board.MakeActor(153, Vector3.zero, board.actorDefaultSkin);
        board.MakeVirus(100, new Vector2(3, 0), Vector2.zero);
        board.MakeActor(150, new Vector2(50, 0), board.actorDefaultSkin);
        board.MakeVirus(100, new Vector2(53, 0), Vector2.zero);
        Collide(board);
        Assert.Same(big.Parts[0], burst);
        Assert.Equal(new[] { 30, 30, 30, 30, 30, 150 }, Masses<PlayerController>(board));
        Assert.Equal(new[] { 100 }, Masses<VirusController>(board));

        board.EnableVirusBlow = false;
        board.MakeActor(300, new Vector2(100, 0), board.actorDefaultSkin);
        board.MakeVirus(100, new Vector2(103, 0), Vector2.zero);
        board.MakeVirus(140, new Vector2(200, 0), Vector2.zero);
        board.MakeMass(15, new Vector2(202, 0), Vector2.right, new Battle.Skins.MassSkinData(Battle.Skins.MassSkin.Default, Color.white));
        Collide(board);
        Assert.Equal(300, Masses<PlayerController>(board).Last());
        Assert.Equal(new[] { 77, 78, 100, 100 }, Masses<VirusController>(board));
        Assert.Empty(Masses<MassController>(board));
    }

    [Fact]
    public void ClearingTheTutorialSceneReturnsEachFoodToThePoolOnce()
    {
        Board();
        var go = new GameObject("TutorialFood");
        go.SetActive(false);
        var food = go.AddComponent<FoodManager>();
        var pool = _pools.FindPool<FoodPool>();
        Engine.SetField(food, "_foodPool", pool);
        var size = pool.CurrentSize;
        food.SpawnTutorial(1, Vector2.zero);
        food.SpawnTutorial(2, Vector2.one);
        food.ClearTutorialScene();
        Assert.Equal(size, pool.CurrentSize);
        Object.DestroyImmediate(go);
    }

    [Fact]
    public void SplitHalvesEveryPartFrom25AndAShotTakes15FromEveryPartOver35()
    {
        var board = Board();
        var me = board.MakeMe(100, Vector3.zero);
        board.Split(me, new Vector2(10, 0));
        Assert.Equal(new[] { 48, 52 }, me.Parts.Select(p => p.Mass).OrderBy(m => m));
        board.Split(me, new Vector2(10, 0));
        board.Split(me, new Vector2(10, 0));
        Assert.Equal(new[] { 12, 12, 13, 13, 13, 14, 23 }, me.Parts.Select(p => p.Mass).OrderBy(m => m));

        var shooter = board.MakeActor(50, new Vector2(100, 0), board.actorDefaultSkin);
        Assert.Equal(15, board.ShootMass(shooter, new Vector2(100, 10)).Single().Mass);
        Assert.Empty(board.ShootMass(shooter, new Vector2(100, 10)));
        Assert.Equal(35, shooter.Parts.Single().Mass);
    }
}
