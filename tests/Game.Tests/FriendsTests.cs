/*
 * Plays the friends feature through real programs and through single components. Most tests use
 * Pair to start the server plus two player folders, Ann in "a" and Bob in "b", and feed each a
 * script built from the constants below. After both scripts run, Lists cuts Ann's output at each
 * "show entriesRoot" echo and the test checks the printed UI tree. The last four tests build
 * windows and entries in the test process instead. They set static FriendsHolder.friends or
 * private fields by reflection and reset them at the end, so later tests in the same process start
 * clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Red;
using UI.Windows;
using UI.Windows.LeaderboardWindow;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Issue: friends. Ann (folder a) stays in the menu and asks Bob (folder b), who plays, from the
/// leaderboard; each job test then goes on as a player would.
/// </summary>
public class FriendsTests
{
    // Bob plays and accepts at about 13 s; Ann asks from the leaderboard with a tag at about 8 s.
    const string Accept = "wait 4\ncall GameStartPanel OnPlayClick\nwait 9\nclick PlayerRequestPopupWindow/acceptButton\n";
    const string Ask = "wait 7\n" + Tagged;
    /// <summary>
    /// Types "pal" into the request popup before confirming, which is why the friend lists later
    /// show tagText "pal" just above nickText "Bob".
    /// </summary>
    const string Tagged = Plus + "type FriendRequestPopupWindow/input pal\nclick FriendRequestPopupWindow/okButton\n";
    /// <summary>
    /// Selects a leaderboard entry and opens its add-friend popup, then waits 1 s before the popup
    /// is used.
    /// </summary>
    const string Plus = "click entryTemplate(Clone)\ncall leaderboardPanel OnClickAddFriend\nwait 1\n";
    /// <summary>
    /// Every use of Open prints entriesRoot once, so it adds one item to what Lists returns.
    /// </summary>
    const string Open = "click ButtonsWindow/friendsButton\nwait 2\nshow entriesRoot\n";
    /// <summary>
    /// Closes the window first, so the list printed next comes from a newly opened window.
    /// </summary>
    const string Reopen = "call FriendsWindow Close\nwait 1\n" + Open;
    /// <summary>
    /// Switches to the Online tab and prints again, which also adds one item to Lists.
    /// </summary>
    const string Online = "click TabsRoot/Online\nwait 1\nshow entriesRoot\n";

    /// <summary>
    /// Both folders get TutorialComplete set and a nickname before any player starts, so each
    /// player starts at the menu under a known name.
    /// </summary>
    static GameRun Pair()
    {
        var run = new GameRun();
        run.Prefs("a", "{\"ints\":{\"TutorialComplete\":1},\"strings\":{\"nickname\":\"Ann\"}}");
        run.Prefs("b", "{\"ints\":{\"TutorialComplete\":1},\"strings\":{\"nickname\":\"Bob\"}}");
        return run;
    }

    // What each "show entriesRoot" printed, in order.
    static List<string> Lists(string output) =>
        output.Split("> show entriesRoot\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToList();

    /// <summary>
    /// Starts Bob without waiting, then runs Ann to the end of her script while Bob runs alongside
    /// her. Bob's output is collected only after Ann's, and the result is (Ann's output, Bob's
    /// output).
    /// </summary>
    static (string a, string b) Both(GameRun run, string a, string b)
    {
        var bob = run.StartPlayer("b", b);
        var ann = run.Play("a", a);
        return (ann, GameRun.Output(bob));
    }

    [Fact]
    public void TheFriendsWindowShowsTheServersListAndTheOnlineTabFiltersIt()
    {
        // Disposing the run kills any player still running, stops the server and deletes the
        // temporary folders.
        using var run = Pair();
        // Bob is online, then gone; the window keeps its tab when it opens again.
        var (ann, _) = Both(run, Ask + "wait 6\n" + Open + Online + "wait 6\n" + Reopen + "click TabsRoot/All\nwait 1\nshow entriesRoot\nquit\n",
            Accept + "wait 8\nquit\n");
        // Ann prints four lists: Open at about 16 s, Online right after it, the reopened window
        // after Bob quits (about 8 s after he accepts), and the All tab.
        var lists = Lists(ann);
        Assert.Equal(4, lists.Count);
        // Lists 0, 1 and 3 show Bob with his tag. List 2 is the reopened window, which stayed on
        // the Online tab while Bob was offline, so it shows no friend entry.
        Assert.All(new[] {lists[0], lists[1], lists[3]}, l => Assert.Contains("tagText \"pal\"\n    nickText \"Bob\"", l));
        Assert.Contains("serverText \"1:1\"", lists[1]);
        Assert.DoesNotContain("friendEntryTemplate", lists[2]);
    }

    [Fact]
    public void AFriendRequestFromTheLeaderboardMakesFriendsOnlyWhenAccepted()
    {
        // Ann sends the first two requests without a tag and the third with "pal". Bob declines at
        // about 12 s and accepts a popup he prints at about 24 s.
        using var run = Pair();
        // The second request meets Bob's open popup (busy); he declines the first and accepts the third.
        var (ann, bob) = Both(run, "wait 7\n" + Plus + "click FriendRequestPopupWindow/okButton\n" + Plus + "click FriendRequestPopupWindow/okButton\nwait 6\n" +
                                   Open + "wait 2\n" + Tagged + "wait 8\n" + Reopen + "quit\n",
            "wait 4\ncall GameStartPanel OnPlayClick\nwait 8\nclick PlayerRequestPopupWindow/declineButton\n" +
            "wait 12\nshow PlayerRequestPopupWindow\nclick PlayerRequestPopupWindow/acceptButton\nwait 2\nquit\n");
        Assert.Contains("text \"wants to be your friend\"", bob);
        var lists = Lists(ann);
        // The first list, printed after the declined and the busy requests, has no friend entry.
        Assert.DoesNotContain("friendEntryTemplate", lists[0]);
        Assert.Contains("tagText \"pal\"\n    nickText \"Bob\"", lists[1]);
        // Bob's folder is started again in the menu. His own list, as the server sends it, now
        // contains Ann.
        Assert.Contains("friendEntryTemplate(Clone)", Lists(run.Play("b", "wait 4\n" + Open + "quit\n"))[0]);
    }

    [Fact]
    public void AnEditedTagAndARemovedFriendReachTheServer()
    {
        // Ann edits the tag to "buddy" and reopens the window. She then clicks delete, prints,
        // clicks delete again and reopens.
        using var run = Pair();
        // Opening again shows the list the server sent after each change.
        var (ann, _) = Both(run, Ask + "wait 6\n" + Open + "call friendEntryTemplate(Clone) OnTagClick\ntype tagInput buddy\n" +
                                 "call friendEntryTemplate(Clone) FinishEdit\nwait 1\n" + Reopen +
                                 "click deleteButton\nwait 0.5\nshow entriesRoot\nclick deleteButton\nwait 1\n" + Reopen + "quit\n",
            Accept + "wait 1\nquit\n");
        var lists = Lists(ann);
        // The tag input isn't printed before OnTagClick.
        Assert.DoesNotContain("tagInput", lists[0]);
        Assert.Contains("tagText \"buddy\"", lists[1]);
        // After one delete click the entry is still listed. After the second click and the
        // reopening, no friend entry is left.
        Assert.Contains("friendEntryTemplate(Clone)", lists[2]);
        Assert.DoesNotContain("friendEntryTemplate", lists[3]);
    }

    [Fact]
    public void AFriendsServerLineMovesThePlayerToTheFriendsRoom()
    {
        // The Team tab's server line moves Ann away first; ServerClick on Bob's entry then brings
        // her to his room.
        using var run = Pair();
        // Ann moves to the Teams room, then follows Bob back to his.
        var (ann, _) = Both(run, Ask + "wait 2\nclick TabsRoot/Team\nwait 0.5\nclick serverLineTemplate(Clone)\ncall GameStartPanel OnPlayClick\nwait 3\nshow title\n" +
                                 Open + "call friendEntryTemplate(Clone) ServerClick\nwait 4\nshow title\nshow leaderboardPanel\nquit\n",
            Accept + "wait 9\nquit\n");
        Assert.Contains("serverText \"1:1\"", Lists(ann)[0]);
        // Collects every printed room title count. The last two are the title before and after
        // ServerClick.
        var titles = Regex.Matches(ann, "title \"Room online: (\\d+)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(new[] {"0", "1"}, titles.TakeLast(2));
        // Searching only after the last leaderboard echo checks the leaderboard of the room Ann
        // moved to.
        Assert.Contains("text \"1. Bob\"", ann.Substring(ann.LastIndexOf("> show leaderboardPanel")));
    }

    [Fact]
    public void AFriendOffScreenHasAnEdgeMarkerThatFollowsThem()
    {
        using var run = Pair();
        // Each look prints the camera position, Bob's nick position from the pool dump, and the
        // marker's anchored position.
        const string look = "call BattleCamera get_position\nshow PoolsManager\ncall friendMarkerTemplate(Clone) get_anchoredPosition\n";
        var (ann, _) = Both(run, Ask + "wait 4\ncall GameStartPanel OnPlayClick\nwait 2\n" + look + "wait 3\n" + look + "quit\n",
            Accept + "wait 1\ndrag GameControlsWindow/joystick 0 100\nwait 8\nquit\n");
        const string n = "(-?[\\d.]+)";
        // Camera lines are told apart by their z of -10.00. The marker pattern only matches lines
        // with two numbers, so camera lines never count as markers.
        var cameras = Regex.Matches(ann, $"^\\({n}, {n}, -10.00\\)$", RegexOptions.Multiline);
        var bobs = Regex.Matches(ann, $"NickText \"Bob\" @\\({n}, {n}\\)");
        var markers = Regex.Matches(ann, $"^\\({n}, {n}\\)$", RegexOptions.Multiline);
        // One marker line is expected per look. If Bob were on screen, the marker call would print
        // no position.
        Assert.Equal(2, markers.Count);
        for (var i = 0; i < 2; i++)
        {
            // The invariant culture makes "." the decimal point whatever the machine's locale is.
            float F(Match m, int g) => float.Parse(m.Groups[g].Value, System.Globalization.CultureInfo.InvariantCulture);
            var marker = new Vector2(F(markers[i], 1), F(markers[i], 2));
            var toBob = new Vector2(F(bobs[i], 1) - F(cameras[i], 1), F(bobs[i], 2) - F(cameras[i], 2));
            // The marker must sit on an edge of the 1280×720 canvas, with |x| at 640 or |y| at
            // 360, and point within 3° of the direction from the camera to Bob.
            Assert.True(Mathf.Abs(Mathf.Abs(marker.x) - 640) < 0.1f || Mathf.Abs(Mathf.Abs(marker.y) - 360) < 0.1f, marker.ToString());
            Assert.True(Vector2.Angle(marker, toBob) < 3, marker + " " + toBob);
        }
    }

    [Fact]
    public void TheOnlineTabListsOnlyOnlineFriends()
    {
        // An empty cluster map gives the window a server list to read without starting any server.
        ServersHolder.Refresh(new Network.ServerListConfig {clusters = new Dictionary<ClusterType, Network.ClusterConfig>()});
        var window = new GameObject("Friends", typeof(RectTransform), typeof(FriendsWindow));
        // One frame runs before the tab manager is looked up among the window's children.
        Engine.Frame();
        var manager = window.GetComponentInChildren<FriendsTabManager>();
        var flags = ScriptableObject.CreateInstance<Scriptable.CountryFlagDatabase>();
        Engine.SetField(flags, "_flagsWithBorder", new[] {new Scriptable.CountryFlagDatabase.FlagEntry {Cluster = ClusterType.eu}});
        // The entry template is inactive, which is why it is found with includeInactive. Its flag
        // database knows only the eu cluster that friend 1 uses.
        Engine.SetField(manager.GetComponentInChildren<FriendWindowEntry>(true), "_flagDatabase", flags);
        FriendsHolder.friends = new Dictionary<int, FriendEntry>
        {
            [1] = new FriendEntry {friendId = 1, tag = "", lastName = "On", level = 2, online = true, cluster = "eu"},
            [2] = new FriendEntry {friendId = 2, tag = "", lastName = "Off", level = 3, cluster = ""}
        };
        // Sets the window's tab, rebuilds the entries and runs a frame. It then returns the ids of
        // the active entries only; the template is skipped because inactive children are left out.
        int[] Shown(FriendTab.TabType tab)
        {
            window.GetComponent<FriendsWindow>().GetOrCreate<CFriendsWindow>().Tab.Value = tab;
            manager.Refresh();
            Engine.Frame();
            return manager.GetComponentsInChildren<FriendWindowEntry>().Select(e => e.PlayerId).ToArray();
        }
        Assert.Equal(new[] {1, 2}, Shown(FriendTab.TabType.All));
        Assert.Equal(new[] {1}, Shown(FriendTab.TabType.Online));
        // The friends map and the window are shared state in this process, so they are cleared
        // here.
        FriendsHolder.friends.Clear();
        Object.Destroy(window);
    }

    [Fact]
    public void LeaderboardNamesAreColouredForMeMyFriendsAndOthers()
    {
        var entry = new GameObject("Entry", typeof(RectTransform), typeof(LeaderBoardEntry)).GetComponent<LeaderBoardEntry>();
        // Player 7 becomes "me" by writing GameBoard's private static id. Player 8 is made a
        // friend, and 9 is neither.
        typeof(GameBoard).GetField("_myPlayerId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 7);
        FriendsHolder.friends = new Dictionary<int, FriendEntry> {[8] = new FriendEntry {friendId = 8}};
        Color Colour(int id)
        {
            entry.UpdateData(new Player(new PlayerConnected {id = id, name = "P" + id, clanTag = ""}));
            return entry.text.color;
        }
        Assert.Equal((Color) Config.MY_NICK_COLOR, Colour(7));
        Assert.Equal((Color) Config.FRIEND_NICK_COLOR, Colour(8));
        Assert.Equal(Config.NORMAL_NICK_COLOR, Colour(9));
        FriendsHolder.friends.Clear();
        // Restores the id and the friends map, so other tests don't see player 7 as the local
        // player.
        typeof(GameBoard).GetField("_myPlayerId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
        Object.Destroy(entry.gameObject);
    }

    /// <summary>
    /// Each expected point is the direction scaled by the smaller of 640/|x| and 360/|y|. For
    /// example, (-300, 50) gives min(2.133, 7.2) = 2.133, so the point is (-640, 106.67). For (100,
    /// 100) the factor is 3.6, so the point is (360, 360).
    /// </summary>
    [Theory]
    [InlineData(100, 100, 360, 360)]
    [InlineData(100, -10, 640, -64)]
    [InlineData(-300, 50, -640, 106.67f)]
    [InlineData(-20, -300, -24, -360)]
    public void AMarkerSitsWhereTheRayToTheFriendLeavesTheScreen(float x, float y, float edgeX, float edgeY)
    {
        // The canvas size sets the screen half-extents of 640 and 360 that the expected points
        // use.
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        ((RectTransform) canvas.transform).sizeDelta = new Vector2(1280, 720);
        var markers = new GameObject("Markers", typeof(RectTransform), typeof(MarkerManager));
        markers.transform.SetParent(canvas.transform, false);
        // One frame runs before FindBorderIntersect is invoked through reflection.
        Engine.Frame();
        var edge = (Vector2) typeof(MarkerManager).GetMethod("FindBorderIntersect", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(markers.GetComponent<MarkerManager>(), new object[] {new Vector2(x, y)});
        Assert.True((new Vector2(edgeX, edgeY) - edge).magnitude < 0.1f, edge.ToString());
        Object.Destroy(canvas);
    }
}
