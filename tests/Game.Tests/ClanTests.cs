/*
 * Tests clans in two ways. The end-to-end tests run two scripted players named Ann and Bob through
 * GameRun and split each output into the blocks printed by its show commands. The direct tests
 * build a ClanPageUI, feed it ClanInfoPacket and ClanCreateResult values through Process, and read
 * the page's fields. Those tests share static state: the private player id and the clan fields of
 * GameBoard.accInfo, and MyClanInfo. Drop clears that state after each direct test.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using UI.Windows;
using UI.Windows.ChatWindow;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Issue: clans. Job tests run the server stand-in (new accounts at level 5, where the clan button shows) and
/// two players, Ann (p1) and Bob (p2); rule tests drive the clan page and the chat popup directly.
/// </summary>
public class ClanTests
{
    /// <summary>
    /// Waits, opens the clan window from the buttons bar and gives it 2 s to load.
    /// </summary>
    const string Open = "wait 4\nclick ButtonsWindow/clanButton\nwait 2\n";
    /// <summary>
    /// Suffix printed after a field's value when the field is marked; an unmarked field ends with a
    /// newline instead, as the asserts check.
    /// </summary>
    const string Tint = " tint (1, 0.5, 0.5)";

    /// <summary>
    /// Types name and tag on the create form and submits, waiting 2 s for the answer.
    /// </summary>
    static string Create(string name, string tag) =>
        $"call ClanPage ShowCreateForm\ntype InputName {name}\ntype InputTag {tag}\ncall ClanPage CreateClan\nwait 2\n";

    /// <summary>
    /// Both players get the finished tutorial plus the nicknames the asserts expect; the caller
    /// disposes the run.
    /// </summary>
    static GameRun Run()
    {
        var run = new GameRun("--level 5");
        run.Prefs("p1", "{\"ints\":{\"TutorialComplete\":1},\"strings\":{\"nickname\":\"Ann\"}}");
        run.Prefs("p2", "{\"ints\":{\"TutorialComplete\":1},\"strings\":{\"nickname\":\"Bob\"}}");
        return run;
    }

    // What each show command printed, in order.
    static string[] Shows(string output) => output.Split("\n> ").Where(b => b.StartsWith("show")).ToArray();

    // Ann creates [WLF] Wolves and invites Bob from his line in the chat; Bob accepts. Then each runs its own commands.
    static (string[] ann, string[] bob) Invite(string annThen, string bobThen)
    {
        using var run = Run();
        var bob = run.StartPlayer("p2", "wait 4\nclick ButtonsWindow/chatButton\nwait 2\ntype messageInput Hello\nwait 14\n" +
                                        "show PlayerRequestPopupWindow\nclick PlayerRequestPopupWindow/acceptButton\nwait 2\n" + bobThen + "quit\n");
        var ann = run.Play("p1", "wait 2\n" + Open + Create("Wolves", "WLF") + "click ButtonsWindow/chatButton\nwait 2\n" +
                                 "click chatRoot/chatEntryTemplate(Clone)\nwait 1\nclick inviteToClanButton\nwait 12\ncall ChatWindow Close\n" +
                                 annThen + "quit\n");
        // Play returns Ann's output, and only then is Bob's read.
        return (Shows(ann), Shows(GameRun.Output(bob)));
    }

    [Fact]
    public void TheWindowOffersCreationWithoutAClanAndLoadsTheClanWithOne()
    {
        using var run = Run();
        // first[0] is shown before the clan exists.
        var first = Shows(run.Play("p1", Open + "show ClanWindow\n" + Create("Wolves", "WLF") + "quit\n"));
        Assert.Contains("CreateClanPage", first[0]);
        Assert.DoesNotContain("MyClanPage", first[0]);
        // A second session of p1 must find the clan the first one created.
        var again = Shows(run.Play("p1", Open + "show ClanWindow\nquit\n"));
        Assert.Contains("clanShortName \"WLF\"", again[0]);
        Assert.Contains("clanLongName \"Wolves\"", again[0]);
        // The power of 24965 exp (level 5), in K as the ratings tab's total.
        Assert.Contains("rating \"24.96K\"", again[0]);
        Assert.DoesNotContain("CreateClanPage", again[0]);
    }

    [Fact]
    public void ABadOrBusyTagOrABadNameMarksItsFieldAndGoodOnesCreateTheClan()
    {
        // Bob creates [BRS] Bears alongside, and Ann's extra 2 s wait lets that tag be taken
        // first.
        using var run = Run();
        var bears = run.StartPlayer("p2", Open + Create("Bears", "BRS") + "quit\n");
        // Four shows: tag "W" rejected, name "Wo" rejected, tag BRS busy, then WLF accepted.
        var shows = Shows(run.Play("p1", "wait 2\n" + Open + Create("Wolves", "W") + "show CreateFormPage\n" +
                                         "type InputTag WLF\ntype InputName Wo\ncall ClanPage CreateClan\nwait 2\nshow CreateFormPage\n" +
                                         "type InputName Wolves\ntype InputTag BRS\ncall ClanPage CreateClan\nwait 2\nshow CreateFormPage\n" +
                                         "type InputTag WLF\ncall ClanPage CreateClan\nwait 2\nshow ClanPage\nquit\n"));
        // Bob's run is collected but not checked.
        GameRun.Output(bears);
        Assert.Contains("InputTag \"W\"" + Tint, shows[0]);
        Assert.Contains("InputName \"Wolves\"\n", shows[0]);
        Assert.Contains("InputName \"Wo\"" + Tint, shows[1]);
        Assert.Contains("InputTag \"WLF\"\n", shows[1]);
        Assert.Contains("InputTag \"BRS\"" + Tint, shows[2]);
        Assert.Contains("InputName \"Wolves\"\n", shows[2]);
        Assert.Contains("clanShortName \"WLF\"", shows[3]);
        Assert.Contains("members \"1/30\"", shows[3]);
        Assert.DoesNotContain("CreateFormPage", shows[3]);
    }

    [Fact]
    public void TheLeaderSeesMembersEditsRemovesDissolvesAndCancels()
    {
        // The first delete click leaves Bob listed in ann[1] and the second removes him in ann[2].
        // ann[3] is the dissolve prompt, ann[4] the page once dissolving, and ann[5] the page
        // after cancelling.
        var (ann, _) = Invite("call ClanPage OnDescClick\ntype descriptionInput Night hunters\ncall ClanPage FinishEdit\nwait 2\n" +
                              "show clanMembersRoot\nclick deleteButton\nwait 0.5\nshow clanMembersRoot\nclick deleteButton\nwait 2\nshow MyClanPage\n" +
                              "call ClanPage DisbandPress\nwait 1\nshow CommonPopupWindow\nclick CommonPopupWindow/okButton\nwait 2\nshow MyClanPage\n" +
                              "call ClanPage CancelDissolve\nwait 2\nshow MyClanPage\n", "");
        // The edit's answer refreshes the rows: Bob has quit, so his row shows how long he has been away; only his row can be removed.
        Assert.Matches("clanMemberTemplate\\(Clone\\)\n +deleteButton \\[button\\]\n +levelText \"5\"\n.*\n +lastOnlineText \"[1-9]\\d*s\"\n +nickText \"Bob\"", ann[0]);
        // Ann's own row carries the crown and was last online 0 s ago.
        Assert.Contains("crownImage\n    lastOnlineText \"0s\"", ann[0]);
        Assert.Contains("nickText \"Bob\"", ann[1]);
        Assert.DoesNotContain("Bob", ann[2]);
        Assert.Contains("description \"Night hunters\"", ann[2]);
        Assert.Contains("members \"1/30\"", ann[2]);
        Assert.Contains("text \"Dissolve the clan?\"", ann[3]);
        // A full day is left, or 23h 59m if a second passes before the page renders.
        Assert.Matches("DissolveText \"Clan dissolves in (1d 0h|23h 59m)\"\n +DissolveCancel", ann[4]);
        Assert.DoesNotContain("DissolveButton", ann[4]);
        Assert.Contains("DissolveButton", ann[5]);
        Assert.DoesNotContain("DissolveInfo", ann[5]);
    }

    [Fact]
    public void TheInvitedPlayerAcceptsJoinsThePageAndLeavesAfterTheConfirmation()
    {
        // Ann's members list is shown while Bob is still connected, so his row reads 0s.
        var (ann, bob) = Invite("show clanMembersRoot\n", Open + "show MyClanPage\ncall ClanPage LeavePress\nwait 1\n" +
                                                         "show CommonPopupWindow\nclick CommonPopupWindow/okButton\nwait 2\nshow ClanWindow\n");
        Assert.Contains("lastOnlineText \"0s\"\n    nickText \"Bob\"", ann[0]);
        Assert.Contains("text \"invites you to join a clan\"", bob[0]);
        Assert.Contains("WLF", bob[0]);
        Assert.Contains("members \"2/30\"", bob[1]);
        Assert.Contains("nickText \"Bob\"", bob[1]);
        Assert.Contains("LeaveButton", bob[1]);
        Assert.DoesNotContain("DissolveButton", bob[1]);
        Assert.Contains("text \"Leave the clan?\"", bob[2]);
        Assert.Contains("CreateClanPage", bob[3]);
        Assert.DoesNotContain("MyClanPage", bob[3]);
    }

    [Fact]
    public void TheRatingsTabListsClansByTheChosenTypeWithTheFirstMarked()
    {
        using var run = Run();
        var bears = run.StartPlayer("p2", Open + Create("Bears", "BRS") + "quit\n");
        // The first show is the default type; RatingTypeSelected 2 switches to the total, as the
        // scores below expect.
        var shows = Shows(run.Play("p1", Open + Create("Wolves", "WLF") + "wait 2\nclick TabsRoot/Ratings\nwait 2\nshow RatingsPage\n" +
                                         "call RatingsPage RatingTypeSelected 2\nwait 2\nshow RatingsPage\nquit\n"));
        GameRun.Output(bears);
        // This week's gain is nothing yet; the total is the members' exp (level 5 from the start).
        foreach (var (shown, score) in new[] { (shows[0], "0"), (shows[1], "24965") })
        {
            // Skip(1) drops the text before the first row.
            var rows = shown.Split("ratingEntryTemplate(Clone)").Skip(1).ToArray();
            Assert.Equal(2, rows.Length);
            // Both clans tie on score, so their order is not fixed and the tags are compared
            // sorted.
            Assert.Equal(new[] { "BRS", "WLF" }, rows.Select(r => r.Contains("\"BRS\"") ? "BRS" : "WLF").OrderBy(t => t));
            Assert.All(rows, r => Assert.Contains("Score \"" + score + "\"", r));
            Assert.Contains("Place \"1\"", rows[0]);
            Assert.Contains("Crown", rows[0]);
            Assert.DoesNotContain("Crown", rows[1]);
        }
    }

    // The page of clan 7 led by Ann (1) with Bob (2), seen by the given player.
    static ClanPageUI Page(int me, long dissolveTime = 0)
    {
        // The page's Awake waits for the popup window, which never comes here: xunit must not wait for it.
        SynchronizationContext.SetSynchronizationContext(null);
        // Sets the private static _myPlayerId, so the page judges leadership against me: 1 is Ann
        // the leader and 2 is Bob.
        typeof(GameBoard).GetField("_myPlayerId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, me);
        // Matches clanId 7 of the packet that Info sends.
        GameBoard.accInfo.clanId = 7;
        var go = new GameObject("ClanPage");
        // Inactive while the page is added, so the description input can be hidden before Awake
        // runs and the later OnDescClick check starts from hidden.
        go.SetActive(false);
        var page = go.AddComponent<ClanPageUI>();
        page.descriptionInput.gameObject.SetActive(false);
        go.SetActive(true);
        Info(dissolveTime);
        return page;
    }

    static void Info(long dissolveTime)
    {
        new ClanInfoPacket
        {
            // dissolveTime 0 is what the leader test passes for a clan that is not dissolving,
            // where DissolveButton is expected.
            clanId = 7, found = true, leaderId = 1, membersLimit = 30, dissolveTime = dissolveTime,
            members = { new ClanEntry { playerId = 1, nick = "Ann", level = 9, online = true, isLeader = true, exp = 2 },
                        new ClanEntry { playerId = 2, nick = "Bob", level = 5, exp = 1 } }
        }.Process();
        // One frame lets the page apply the processed info.
        Engine.Frame();
    }

    static void Drop(Component page)
    {
        // Immediate destroy and cleared clan state keep the next test from seeing this page or
        // clan.
        UnityEngine.Object.DestroyImmediate(page.gameObject);
        MyClanInfo.DropClan();
        GameBoard.accInfo.ResetClan();
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void OnlyTheLeaderGetsTheLeadersControls(int me)
    {
        var leader = me == 1;
        var page = Page(me);
        Assert.Equal(leader, page.DissolveButton.activeSelf);
        Assert.Equal(!leader, page.LeaveButton.activeSelf);
        // A delete button on the other members' rows only, never on the leader's own.
        var deletes = page.GetComponentsInChildren<Button>().Select(b => b.GetComponentInParent<ClanWindowEntry>().Name);
        Assert.Equal(leader ? new[] { "Bob" } : new string[0], deletes);
        page.OnDescClick();
        Assert.Equal(leader, page.descriptionInput.gameObject.activeSelf);
        // Resends the info with a dissolve an hour away; the info shows for both, and only the
        // leader gets the cancel.
        Info(TimeUtils.GetGMTInSec() + 3600);
        Assert.True(page.DissolveInfo.activeSelf);
        Assert.False(page.DissolveButton.activeSelf);
        Assert.Equal(leader, page.DissolveCancel.activeSelf);

        var popup = new GameObject("popup", typeof(RectTransform));
        var chat = popup.AddComponent<ChatPopup>();
        // The popup's invite button, found among inactive children too, is active only when the
        // viewer leads a clan.
        chat.Show(new ChatMessageIn("Hi") { name = "Cid", userId = 3 });
        Assert.Equal(leader, popup.GetComponentsInChildren<Button>(true).First(b => b.name == "inviteToClanButton").gameObject.activeSelf);
        UnityEngine.Object.DestroyImmediate(popup);
        Drop(page);
    }

    [Theory]
    [InlineData(90061, "1d 1h")]
    [InlineData(3725, "1h 2m")]
    [InlineData(125, "2m")]
    public void ADissolvingClanCountsDownToItsDissolveTime(int secondsLeft, string shown)
    {
        var page = Page(1, TimeUtils.GetGMTInSec() + secondsLeft);
        Assert.EndsWith(" " + shown, page.DissolveText.text);
        Drop(page);
    }

    [Fact]
    public void CreateErrorsMarkTheTagOrTheNameAndSuccessJoinsTheClan()
    {
        var page = Page(1);
        // The clan is cleared after the page is built, so the create results arrive while the
        // player has no clan.
        MyClanInfo.DropClan();
        GameBoard.accInfo.ResetClan();
        // Each error clears the marks of the one before: busy and bad tags mark the tag, a bad name the name.
        foreach (var (error, tag, name) in new[] { (1, true, false), (3, false, true), (10, false, false), (2, true, false) })
        {
            new ClanCreateResult { error = error }.Process();
            Assert.Equal(tag, page.InputTag.colors.normalColor != Color.white);
            Assert.Equal(name, page.InputName.colors.normalColor != Color.white);
        }
        // Success copies clanId 4 and perms 15 into GameBoard.accInfo.
        new ClanCreateResult { error = 0, clanId = 4, clanPerms = 15 }.Process();
        Assert.Equal((4, 15), (GameBoard.accInfo.clanId, GameBoard.accInfo.clanPerms));
        Drop(page);
    }
}
