/*
 * Battle tests in two groups. The Run fixture starts four game servers with different board
 * options and six scripted players at once, waits for every player to quit and keeps each player's
 * printed output; the job tests only read those outputs, picking a command's listing with Shown
 * and parsing cells, sprites and texts out of it. The rule tests build cells, the update manager,
 * a board and the leaderboard panel inside this process and set private fields by reflection. They
 * put back in finally blocks any static they change (board size, own player id, the object table),
 * because those statics outlive the test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Battle.CellsControllers;
using Battle.Manager;
using UI.Windows.LeaderboardWindow;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Issue: the battle. The job tests share one run (BattleTests.Run): four servers and six players play at once,
/// each test reads its job from what the players printed. The rule tests call the classes.
/// </summary>
public class BattleTests : IClassFixture<BattleTests.Run>
{
    /// <summary>
    /// PlayerPrefs contents with the tutorial marked done, written for every player but Bob.
    /// </summary>
    const string Done = "{\"ints\":{\"TutorialComplete\":1}}";
    /// <summary>
    /// Script that goes to the team mode: opens the Team tab, picks the listed server line and
    /// clicks Play, then clicks it again 3 s later.
    /// </summary>
    const string ToTeams = "click TabsRoot/Team\nclick serverLineTemplate(Clone)\ncall GameStartPanel OnPlayClick\nwait 3\ncall GameStartPanel OnPlayClick\n";

    /// <summary>
    /// Created once by xUnit for all tests of the class through IClassFixture and disposed after
    /// the last one, so the whole match is played once and every job test reads the same outputs.
    /// </summary>
    public sealed class Run : IDisposable
    {
        readonly List<GameRun> _servers = new List<GameRun>();
        /// <summary>
        /// One output per player, set in the constructor; CidPrefs is Cid's PlayerPrefs.json as it
        /// stood after Cid quit.
        /// </summary>
        public readonly string Ann, Bob, Cid, Killer, Victim, Watcher, CidPrefs;

        public Run()
        {
            // Ann: a board of 100 keeps 3000 food within reach; Bob: the full board; Cid: a board its cell soon covers;
            // the killer, its victim and a spectator: a board of 60 with no food, so a boosted cell (70) meets the other (20).
            GameRun Server(string args)
            {
                // Tracked so Dispose can end each server after the tests.
                var run = new GameRun(args);
                _servers.Add(run);
                return run;
            }
            var (dense, open, tiny, small) = (Server("--board 100"), Server(""), Server("--board 20 --food 320"), Server("--board 60 --food 0"));
            dense.Prefs("ann", Done);
            // Bob alone gets FloatingJoystick and ControlsV2; the control checks compare his feed
            // button and his Touch drags with Ann's defaults.
            open.Prefs("bob", "{\"ints\":{\"TutorialComplete\":1,\"FloatingJoystick\":1,\"ControlsV2\":1}}");
            tiny.Prefs("cid", Done);
            foreach (var name in new[] { "killer", "victim", "watcher" })
                small.Prefs(name, Done);
            // Only Cid gets a Google Play user, and its output is where score reporting and the
            // ratings leaderboard are checked.
            var gp = new Dictionary<string, string> { ["GP_USER_ID"] = "g1" };
            // The small-board players are staggered: the victim plays right after naming itself,
            // the killer only after its mass boost and 2 more seconds, and the watcher starts
            // spectating after 9 s.
            var players = new[]
            {
                dense.StartPlayer("ann", "wait 4\ntype NickInput Ann\ncall GameStartPanel OnNickChange\ncall SmilesPage/Smile Click\nwait 1\n" +
                    "call GameStartPanel OnPlayClick\nwait 2\nshow GameControlsWindow\nshow ButtonsWindow\nshow Background\nshow PoolsManager\n" +
                    "drag joystick 200 0\nwait 0.7\nshow PoolsManager\ndrag joystick -200 0\nwait 0.7\nshow PoolsManager\ndrag joystick 1 0\nwait 0.5\n" +
                    "click Touch\nclick Touch\nwait 0.7\nshow PoolsManager\nshow EmoticonPanel\nclick splitButtonButton\nclick EmoticonPanel/Smile\n" +
                    "click Touch\nclick Touch\nwait 0.7\nshow PoolsManager\nshow EmoticonPanel\nkey Escape\nwait 0.5\nshow ButtonsWindow\n" +
                    "click menuButton\nwait 0.7\nshow CommonPopupWindow\nkey Escape\nwait 0.7\nshow CommonPopupWindow\nshow ButtonsWindow\n" +
                    "click menuButton\nwait 0.7\nclick CommonPopupWindow/okButton\nwait 1.5\nshow GameStartPanel\n" +
                    "call GameStartPanel OnSpectrateClick\nwait 0.5\nshow ButtonsWindow\nkey Escape\nwait 1\nshow title\nquit\n"),
                open.StartPlayer("bob", "wait 4\ncall BoostsPage/Mass Click\nwait 1\ncall GameStartPanel OnPlayClick\nwait 1\n" +
                    "show GameControlsWindow\nshow PoolsManager\ndrag Touch 200 0\nwait 0.7\nshow PoolsManager\ndrag Touch -200 0\nwait 0.7\n" +
                    "show PoolsManager\nclick feedButton\nwait 0.3\nclick splitButtonButton\nwait 0.3\nshow PoolsManager\nquit\n"),
                tiny.StartPlayer("cid", "wait 4\nshow ButtonsWindow\ncall GameStartPanel OnPlayClick\nwait 0.5\ndrag joystick 200 100\n" +
                    string.Concat(Enumerable.Repeat("wait 0.3\nshow CoinsManager\n", 6)) + "show ButtonsWindow\nclick menuButton\nwait 0.7\n" +
                    "click CommonPopupWindow/okButton\nwait 2.5\nshow ButtonsWindow\ncall GameStartPanel OnRatingsClick\nquit\n", gp),
                small.StartPlayer("killer", "wait 4\ntype NickInput Killer\ncall GameStartPanel OnNickChange\ncall BoostsPage/Mass Click\n" +
                    "wait 2\ncall GameStartPanel OnPlayClick\nwait 2\ndrag joystick 200 200\nwait 9\nshow PoolsManager\nshow leaderboardPanel\n" +
                    "wait 3\nclick menuButton\nwait 0.7\nclick CommonPopupWindow/okButton\nwait 1\n" + ToTeams + "wait 4\nshow LeaderboardWindow\nwait 4\nquit\n"),
                small.StartPlayer("victim", "wait 4\ntype NickInput Victim\ncall GameStartPanel OnNickChange\ncall GameStartPanel OnPlayClick\n" +
                    "wait 4.5\nshow leaderboardPanel\ndrag joystick 200 200\nwait 9\nshow GameStartPanel\n" + ToTeams + "wait 10\n" +
                    "show LeaderboardWindow\nquit\n"),
                small.StartPlayer("watcher", "wait 9\ncall GameStartPanel OnSpectrateClick\nwait 1.5\nshow PoolsManager\nshow Background\n" +
                    "show ButtonsWindow\nclick menuButton\nwait 1\nshow GameStartPanel\nquit\n")
            };
            // Each player's output is collected on its own task, so all six play at once; each
            // .Result below blocks until that player's collection ends.
            var outputs = players.Select(p => System.Threading.Tasks.Task.Run(() => GameRun.Output(p))).ToArray();
            (Ann, Bob, Cid, Killer, Victim, Watcher) = (outputs[0].Result, outputs[1].Result, outputs[2].Result, outputs[3].Result,
                outputs[4].Result, outputs[5].Result);
            // Read after all outputs are in, from Cid's working directory, to see what the game
            // saved there.
            CidPrefs = File.ReadAllText(Path.Combine(players[2].StartInfo.WorkingDirectory, "PlayerPrefs.json"));
        }

        public void Dispose()
        {
            // Ends the four servers; the players have already quit through their scripts.
            foreach (var server in _servers)
                server.Dispose();
        }
    }

    readonly Run _run;

    public BattleTests(Run run) => _run = run;

    /// <summary>
    /// Escapes part so it is counted literally: Count("a.b a.b", "a.b") is 2, and the dot matches
    /// only a dot.
    /// </summary>
    static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    // What the n-th run of a command printed.
    static string Shown(string output, string command, int n) =>
        output.Split("\n> ").Where(block => block == command || block.StartsWith(command + "\n")).ElementAt(n);

    /// <summary>
    /// Invariant culture, so "1.5" parses as 1.5 whatever the machine's locale.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Each cell's mass and position, and each food or ejected mass position, in a PoolsManager listing.
    static List<(int mass, Vector2 at)> Cells(string shown) =>
        Regex.Matches(shown, @"MassText ""(\d+)"" @\((\S+), (\S+)\)")
            .Select(m => (int.Parse(m.Groups[1].Value), new Vector2(F(m.Groups[2].Value), F(m.Groups[3].Value)))).ToList();

    /// <summary>
    /// sprite goes into the regex as it is, so callers may pass patterns such as food_\d; returns
    /// each matching sprite's printed position, in order.
    /// </summary>
    static List<Vector2> Sprites(string shown, string sprite) =>
        Regex.Matches(shown, @"spriteRenderer <" + sprite + @"> @\((\S+), (\S+)\)")
            .Select(m => new Vector2(F(m.Groups[1].Value), F(m.Groups[2].Value))).ToList();

    [Fact]
    public void PlaySpawnsTheNamedCellWithTheControlsTheCameraOnItAndTheScoreAtItsMass()
    {
        // Single requires exactly one cell in the first listing after Play.
        var cell = Cells(Shown(_run.Ann, "show PoolsManager", 0)).Single();
        Assert.Contains("NickText \"Ann\"", Shown(_run.Ann, "show PoolsManager", 0));
        var controls = Shown(_run.Ann, "show GameControlsWindow", 0);
        // Ann's controls have the joystick and the split button but no feed button; Bob's, with
        // the other prefs, do show feedButton.
        Assert.True(controls.Contains("  joystick\n") && controls.Contains("  splitButtonButton") && !controls.Contains("feedButton"), controls);
        // The score text equals the cell's listed mass.
        Assert.Contains($"score \"Score: {cell.mass}\"", Shown(_run.Ann, "show ButtonsWindow", 0));
        var background = Regex.Match(Shown(_run.Ann, "show Background", 0), @"@\((\S+), (\S+)\)");
        // The Background's printed position scaled by 25 must fall within 1 unit of the cell,
        // which is how the test checks that the camera is on it.
        Assert.InRange((new Vector2(F(background.Groups[1].Value), F(background.Groups[2].Value)) * 25 - cell.at).magnitude, 0, 1);
    }

    [Fact]
    public void TheFixedAndTheFloatingJoystickSteerTheCell()
    {
        // Cell x before any drag, after dragging right and after dragging left; the peak in the
        // middle shows that both directions steer.
        var ann = Enumerable.Range(0, 3).Select(i => Cells(Shown(_run.Ann, "show PoolsManager", i)).Single().at.x).ToArray();
        // On Ann's small board one of the two strokes may start at a wall.
        Assert.True(ann[1] - ann[0] > 1 || ann[1] - ann[2] > 1, string.Join(" ", ann));
        var bob = Enumerable.Range(0, 3).Select(i => Cells(Shown(_run.Bob, "show PoolsManager", i)).Single().at.x).ToArray();
        // Bob drags on Touch, the floating joystick, and both strokes must move the cell more than
        // 3 units.
        Assert.True(bob[1] - bob[0] > 3 && bob[1] - bob[2] > 3, string.Join(" ", bob));
    }

    [Fact]
    public void FoodTheCellCoversIsEatenAndAnotherPlayersSmallerCellToo()
    {
        var shown = Shown(_run.Ann, "show PoolsManager", 0);
        var cell = Cells(shown).Single();
        Assert.True(cell.mass > 20);
        // No food sprite may lie within the cell's radius sqrt(mass / π): a mass of 100 gives
        // about 5.64.
        Assert.DoesNotContain(Sprites(shown, @"food_\d"), food => (food - cell.at).magnitude < Mathf.Sqrt(cell.mass / Mathf.PI));
        // The boosted killer's 70 plus the eaten victim's 20 gives exactly 90.
        Assert.Equal(90, Cells(Shown(_run.Killer, "show PoolsManager", 0)).Single().mass);
    }

    [Fact]
    public void SplitAndFeedGoTowardTheAimAndTheEjectedMassShowsTheChosenSmile()
    {
        // Double taps on the board: split, then (the button switched to shooting) feed with the smile chosen.
        Assert.Equal(2, Cells(Shown(_run.Ann, "show PoolsManager", 3)).Count);
        // The fifth, after the second double tap with a smile chosen, shows an ejected mass drawn
        // with the Smile sprite.
        Assert.NotEmpty(Sprites(Shown(_run.Ann, "show PoolsManager", 4), "Smile"));
        // That feed takes the smile count from 5 to 4.
        Assert.Contains("Smile\n    countText \"5\"", Shown(_run.Ann, "show EmoticonPanel", 0));
        Assert.Contains("countText \"4\"", Shown(_run.Ann, "show EmoticonPanel", 1));
        // The feed and split buttons aim where the joystick last pointed (left).
        Assert.Contains("  feedButton\n", Shown(_run.Bob, "show GameControlsWindow", 0));
        // Bob's x before the feed and the split, then the listing after them: the leftmost half
        // and the ejected Default sprite sit more than 3 units to the left, where the last drag
        // pointed.
        var before = Cells(Shown(_run.Bob, "show PoolsManager", 2)).Single().at.x;
        var after = Shown(_run.Bob, "show PoolsManager", 3);
        Assert.Equal(2, Cells(after).Count);
        Assert.True(Cells(after).Min(c => c.at.x) < before - 3 && Sprites(after, "Default").Single().x < before - 3);
    }

    [Fact]
    public void CoinsWonFlyToTheCounterWhichGrowsWhenTheLifeEnds()
    {
        // Cid starts with 100 coins.
        Assert.Contains("coinsText \"100\"", Shown(_run.Cid, "show ButtonsWindow", 0));
        // At least one of the six listings, taken 0.3 s apart, must catch a flying Coin clone.
        Assert.Contains(Enumerable.Range(0, 6), i => Shown(_run.Cid, "show CoinsManager", i).Contains("Coin(Clone)"));
        // The third ButtonsWindow listing, taken after leaving through the menu, must show more
        // than 100.
        var coins = int.Parse(Regex.Match(Shown(_run.Cid, "show ButtonsWindow", 2), "coinsText \"(\\d+)\"").Groups[1].Value);
        Assert.True(coins > 100, coins.ToString());
    }

    [Fact]
    public void TheLeaderboardOrdersPlayersByMassAndTheTeamsIndicatorShowsTheShares()
    {
        // The victim played first, the boosted killer later: the order is by mass.
        Assert.Matches("text \"1\\. Killer\"[^>]*text \"2\\. Victim\"", Shown(_run.Victim, "show leaderboardPanel", 0));
        foreach (var output in new[] { _run.Killer, _run.Victim })
        {
            var teams = Shown(output, "show LeaderboardWindow", 0);
            Assert.Contains("fill 0.78", teams);
            Assert.Contains("fill 0.22", teams);
            // The team window shows no leaderboardPanel.
            Assert.DoesNotContain("leaderboardPanel", teams);
        }
    }

    [Fact]
    public void DeathReturnsToTheMenuWithTheTitleAndTheBestScoreIsCommittedOnce()
    {
        var menu = Shown(_run.Victim, "show GameStartPanel", 0);
        // The victim's menu after death shows the room count and the Play label.
        Assert.Contains("title \"Try again! Room online: 1\"", menu);
        Assert.Contains("Label \"Play\"", menu);
        // The end of a life commits the best score once: the leaderboard, the mass achievements, MaxScore.
        var score = Regex.Match(_run.Cid, @"ReportScore YOUR_SCORE_LEADERBOARD_ID (\d+)").Groups[1].Value;
        Assert.True(int.Parse(score) >= 1000);
        // Exactly one score report and one progress report of 100 for the mass-1000 achievement
        // over Cid's whole run.
        Assert.Equal(1, Count(_run.Cid, "ReportScore"));
        Assert.Equal(1, Count(_run.Cid, "ReportProgress YOUR_MASS_1000_ACHIEVEMENT_ID 100"));
        Assert.Contains($"\"MaxScore\": {score}", _run.CidPrefs);
    }

    [Fact]
    public void SpectateFollowsTheBiggestPlayerAndMenuLeavesTheBattleAfterAConfirmation()
    {
        var shown = Shown(_run.Watcher, "show PoolsManager", 0);
        var killer = Regex.Match(shown, @"NickText ""Killer"" @\((\S+), (\S+)\)");
        var background = Regex.Match(Shown(_run.Watcher, "show Background", 0), @"@\((\S+), (\S+)\)");
        // The watcher's camera, read as Background × 25, must lie within 6 units of Killer's nick
        // on each axis.
        Assert.InRange(Math.Abs(F(background.Groups[1].Value) * 25 - F(killer.Groups[1].Value)), 0, 6);
        Assert.InRange(Math.Abs(F(background.Groups[2].Value) * 25 - F(killer.Groups[2].Value)), 0, 6);
        Assert.Contains("menuButton", Shown(_run.Watcher, "show ButtonsWindow", 0));
        Assert.Contains("Label \"Play\"", Shown(_run.Watcher, "show GameStartPanel", 0));
        // Ann's confirmation text, then her menu after leaving the battle.
        Assert.Contains("text \"Leave the game and go to the menu?\"", Shown(_run.Ann, "show CommonPopupWindow", 0));
        Assert.Contains("title \"Try again! Room online: 0\"", Shown(_run.Ann, "show GameStartPanel", 0));
    }

    [Fact]
    public void TheBackKeyClosesAWindowInBattleAndQuitsWhileSpectating()
    {
        // Listing 1 follows Escape in battle, listing 2 follows Escape closing the popup, listing
        // 3 is taken while spectating; each still has menuButton.
        Assert.Contains("menuButton", Shown(_run.Ann, "show ButtonsWindow", 1));
        // The exact text the script runner prints for an inactive object: Escape closed the popup.
        Assert.Equal("show CommonPopupWindow\nerror: CommonPopupWindow is not active", Shown(_run.Ann, "show CommonPopupWindow", 1));
        Assert.Contains("menuButton", Shown(_run.Ann, "show ButtonsWindow", 2));
        Assert.Contains("menuButton", Shown(_run.Ann, "show ButtonsWindow", 3));
        // Escape while spectating quit the game, so the script never reached show title.
        Assert.DoesNotContain("> show title", _run.Ann);
    }

    [Fact]
    public void TheRatingsButtonOpensTheGooglePlayLeaderboard()
    {
        // The Ratings click's own listing holds the ShowLeaderboardUI line with the score
        // leaderboard id.
        Assert.Contains("ShowLeaderboardUI YOUR_SCORE_LEADERBOARD_ID", Shown(_run.Cid, "call GameStartPanel OnRatingsClick", 0));
    }

    /// <summary>
    /// A cell whose ReturnToPool does nothing, so the rule tests free it with DestroyImmediate
    /// instead.
    /// </summary>
    sealed class Cell : RigidBodyMovementCell
    {
        public override void ReturnToPool()
        {
        }
    }

    static Cell NewCell(int mass, Vector2 at)
    {
        // The Rigidbody2D is added with the object, before the cell component, and _cellGraphics
        // is filled through Engine.SetField before Init runs.
        var cell = new GameObject("cell", typeof(Rigidbody2D)).AddComponent<Cell>();
        Engine.SetField(cell, "_cellGraphics", new GameObject("graphics").AddComponent<MeshRenderer>());
        // ObjectId 7001 is the key under which the hook test files the cell in GameBoard._objects.
        cell.Init(new SpawnObjects.SpawnData { ObjectId = 7001, Mass = (short) mass, Position = at });
        return cell;
    }

    [Fact]
    public void ACellsRadiusFollowsItsMassAndItsVelocityBlendsTowardTheServerUpToTheBoardEdge()
    {
        var cell = NewCell(100, Vector2.zero);
        // Radius is sqrt(mass / π): 100 gives 5.642, and GetRadiusSqr gives 100 / π.
        Assert.Equal(5.642f, cell.Radius, 3);
        Assert.Equal(100 / Mathf.PI, cell.GetRadiusSqr(), 3);
        cell.AddMass(300);
        // Adding 300 makes 400, which doubles the radius to 11.284.
        Assert.Equal(11.284f, cell.Radius, 3);
        // The velocity moves toward the server's at 100 a second; a gap to the server position adds 3 times itself a second.
        cell.SetMovement(new Vector2(10, 0), Vector2.zero);
        // From rest toward a server speed of 10 at 100 a second: 0.02 s gives 2.
        cell.FixedTick(0.02f);
        Assert.Equal(new Vector2(2, 0), cell.Speed);
        cell.SetMovement(new Vector2(10, 0), new Vector2(0, 1));
        cell.FixedTick(0.02f);
        // With a gap of 1 on y, x rises from 2 to 4 and the y speed becomes 3.
        Assert.Equal(4f, cell.Speed.x, 3);
        Assert.Equal(3f, cell.Speed.y, 3);
        // At the board's edge only the outward part of the speed is stopped.
        var size = GameBoard.boardSize;
        // A board of 100 and a cell at x 45 pushed right: its speed must stay zero. The old size
        // is put back in finally.
        GameBoard.boardSize = 100;
        try
        {
            var edge = NewCell(100, new Vector2(45, 0));
            edge.SetMovement(new Vector2(10, 0), new Vector2(45, 0));
            edge.FixedTick(0.02f);
            Assert.Equal(Vector2.zero, edge.Speed);
            // Pushed left from the same place, two ticks give a negative x speed, so only the
            // outward part was stopped.
            edge.SetMovement(new Vector2(-10, 0), new Vector2(45, 0));
            edge.FixedTick(0.02f);
            edge.FixedTick(0.02f);
            Assert.True(edge.Speed.x < 0);
            Object.DestroyImmediate(edge.gameObject);
        }
        finally
        {
            GameBoard.boardSize = size;
            Object.DestroyImmediate(cell.gameObject);
        }
    }

    sealed class Ticker : UnityEngine.ApiProxy.MonoBehaviourManual, UnityEngine.ApiProxy.ITickable
    {
        /// <summary>
        /// Counts ticks; when Enables is set, each tick activates that object.
        /// </summary>
        public int Ticks;
        public GameObject Enables;

        public void Tick(float dt)
        {
            Ticks++;
            Enables?.SetActive(true);
        }
    }

    [Fact]
    public void TheUpdateManagerTicksWhatIsEnabledFromItsNextLoopAndNotWhatWasDisabled()
    {
        var holder = new GameObject("updates");
        // The manager's own object is inactive, so the engine never runs its Update; the test
        // calls the private Update itself, one loop per call.
        holder.SetActive(false);
        var manager = holder.AddComponent<UnityEngine.ApiProxy.MonoBehaviourUpdateManager>();
        void Update() => typeof(UnityEngine.ApiProxy.MonoBehaviourUpdateManager).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, null);
        var second = new GameObject("second");
        second.SetActive(false);
        // second starts inactive, so there is nothing to tick for it until first enables it.
        var enabled = second.AddComponent<Ticker>();
        var first = new GameObject("first").AddComponent<Ticker>();
        first.Enables = second;
        try
        {
            // The first enables the second inside its Tick; then the first is disabled between loops.
            Update();
            first.gameObject.SetActive(false);
            // Loop two ticks second but not the now inactive first, giving one tick each.
            Update();
            Assert.Equal(1, first.Ticks);
            Assert.Equal(1, enabled.Ticks);
        }
        finally
        {
            Object.DestroyImmediate(first.gameObject);
            Object.DestroyImmediate(second);
            Object.DestroyImmediate(holder);
            UnityEngine.ApiProxy.MonoBehaviourManual.CommitTick();
        }
    }

    // A board that never wakes (its object stays inactive), playing for player id `me`.
    static GameBoard Board(int me)
    {
        var go = new GameObject("board");
        go.SetActive(false);
        var board = go.AddComponent<GameBoard>();
        var game = new CGameManager();
        game.GameState.Value = GameState.BattleSession;
        Engine.SetField(board, "_gameManager", game);
        typeof(GameBoard).GetProperty("Instance").SetValue(null, board);
        typeof(GameBoard).GetField("_myPlayerId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, me);
        return board;
    }

    [Fact]
    public void TheLeaderboardShowsTheTopByMassAndKeepsTheOwnLine()
    {
        var board = Board(9);
        var panel = new GameObject("leaderboard", typeof(RectTransform)).AddComponent<LeaderboardPanel>();
        panel.closeButton.gameObject.AddComponent<Image>();
        // One frame so the new panel starts before UpdateInfo.
        Engine.Frame();
        try
        {
            // Nine players P1 to P9 with mass 1000 - id, so 999 down to 991, listed in that order;
            // the own id 9 is last.
            var players = Enumerable.Range(1, 9).Select(id =>
            {
                var player = new Player(new PlayerConnected { id = id, name = "P" + id });
                typeof(Player).GetProperty("Mass").SetValue(player, 1000 - id);
                return player;
            }).ToList();
            string Rows() => string.Join(",", panel.GetComponentsInChildren<LeaderBoardEntry>().Select(e => e.text.text));
            LeaderboardPanel.UpdateInfo(players);
            // Seven rows: the top six, then the own player with its real rank 9 in place of P7.
            Assert.Equal("1. P1,2. P2,3. P3,4. P4,5. P5,6. P6,9. P9", Rows());
            // P9's Mass is still 991; only the list order puts it first, and the rows follow that
            // order, numbering P9 as 1 and giving the seventh row to P6.
            LeaderboardPanel.UpdateInfo(players.OrderByDescending(p => p.Id == 9 ? 2000 : p.Mass).ToList());
            Assert.Equal("1. P9,2. P1,3. P2,4. P3,5. P4,6. P5,7. P6", Rows());
        }
        finally
        {
            // Resets the static own player id so later tests do not play as 9.
            typeof(GameBoard).GetField("_myPlayerId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
            Object.DestroyImmediate(panel.gameObject);
            Object.DestroyImmediate(board.gameObject);
        }
    }

    [Fact]
    public void ThePacketHooksTurnAbsoluteMassIntoGrowthAndSyncCoinsWithoutACell()
    {
        var board = Board(-1);
        var cell = NewCell(100, Vector2.zero);
        // The static object table, read by reflection; the cell is added under its ObjectId and
        // removed in finally.
        var objects = (Dictionary<int, ICell>) typeof(GameBoard).GetField("_objects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        objects.Add(cell.ObjectId, cell);
        void Process(Packet packet) =>
            typeof(GameBoard).GetMethod("ProcessNetPacket", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(board, new object[] { packet });
        try
        {
            var change = new ChangeMass();
            // Masses are absolute: 150 takes the cell from 100 to 150, and 7999 has no object and
            // is skipped without error.
            change.masses.Add(cell.ObjectId, 150);
            change.masses.Add(7999, 10);
            Process(change);
            Assert.Equal(150, cell.Mass);
            // Coins for a blob that has no cell still set the balance to 321 rather than adding 5.
            Process(new CoinsGained { balance = 321, coinsGained = 5, blobId = 7999 });
            Assert.Equal(321, GameBoard.accInfo.coins);
            // Another player's disconnect that the board never heard of changes nothing.
            Process(new PlayerDisconnected { id = 42 });
            // The state read back from the board's private _gameManager stays BattleSession.
            Assert.Equal(GameState.BattleSession, ((CGameManager) typeof(GameBoard)
                .GetField("_gameManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board)).GameState.Value);
        }
        finally
        {
            objects.Remove(cell.ObjectId);
            Object.DestroyImmediate(cell.gameObject);
            Object.DestroyImmediate(board.gameObject);
        }
    }
}
