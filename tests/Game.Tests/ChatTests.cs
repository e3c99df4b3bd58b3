/*
 * Tests the chat in two ways. The end-to-end tests run through GameRun: each starts scripted
 * players, then searches the text each player printed for the expected UI lines. The other tests
 * build a ChatWindow directly, call its non-public handlers by reflection and step frames with
 * Engine.Frame. Run saves the Done prefs for players a and b before starting them, and it returns
 * their outputs in start order. Id pulls a player's number from that output so asserts can name
 * who spoke.
 */
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UI.Windows.ChatWindow;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Issue: the chat. Job tests run the server stand-in and two players; rule tests drive the chat window here.</summary>
public class ChatTests
{
    /// <summary>
    /// Prefs JSON with TutorialComplete set to 1, saved for each player before it starts.
    /// </summary>
    const string Done = "{\"ints\":{\"TutorialComplete\":1}}";

    /// <summary>
    /// Takes the digits after "Player ID: " in a player's output; on no match Groups[1].Value is an
    /// empty string, so the asserts built from it would look for "Player " with no number.
    /// </summary>
    static string Id(string output) => Regex.Match(output, @"Player ID: (\d+)").Groups[1].Value;

    /// <summary>
    /// Both players' prefs are written before either starts, and outputs come back indexed 0 for a
    /// and 1 for b, which the tests' o[0] and o[1] rely on.
    /// </summary>
    static string[] Run(GameRun run, string a, string b)
    {
        run.Prefs("a", Done);
        run.Prefs("b", Done);
        var first = run.StartPlayer("a", a);
        var second = run.StartPlayer("b", b);
        return new[] { GameRun.Output(first), GameRun.Output(second) };
    }

    [Fact]
    public void BothPlayersSeeWhatIsSaidInTheirClusterRoomButNotASingleLetter()
    {
        using var run = new GameRun();
        // Player b types "Hello there" and then the one-letter "x", and both players show chatRoot
        // afterwards, so the loop checks the same three facts in both outputs.
        var o = Run(run, "wait 4\nclick chatButton\nwait 6\nshow chatRoot\nquit\n",
                         "wait 4\nclick chatButton\nwait 3\ntype messageInput Hello there\ntype messageInput x\nwait 3\nshow chatRoot\nquit\n");
        foreach (var output in o)
        {
            Assert.Contains("messageText \"Welcome to the en chat\"", output);
            // Nick and message are expected on adjacent lines at the entry's indent, which ties
            // the nick of player b, from Id(o[1]), to that exact message.
            Assert.Contains($"nickText \"Player {Id(o[1])}\"\n    messageText \"Hello there\"", output);
            Assert.DoesNotContain("messageText \"x\"", output);
        }
    }

    [Fact]
    public void TheRoomSelectorOffersTheListedRoomsAndJoinsTheOneClicked()
    {
        // Starts the run with "--chat-rooms 2"; the asserts below expect the selector to offer eu
        // and ru.
        using var run = new GameRun("--chat-rooms 2");
        run.Prefs("a", Done);
        var output = run.Play("a", "wait 4\nclick chatButton\nwait 2\nshow Rooms\nclick Rooms/ru\nwait 2\nshow ChatWindow\nquit\n");
        // The listing must end right after ru at the next command prompt, so no third room is
        // offered.
        Assert.Contains("Rooms\n  eu\n  ru\n>", output);
        // Searching only the text after the click shows the ru welcome came from joining that
        // room.
        Assert.Contains("messageText \"Welcome to the ru chat\"", output.Substring(output.IndexOf("click Rooms/ru")));
        Assert.Contains("ru\n      roomsSelector", output);
    }

    [Fact]
    public void TheMessagePopupRepliesReportsAndAddsAFriendWithATag()
    {
        // Player a says "Hi all"; player b clicks that entry three times to reply, add a friend
        // tagged Pal and report, and the reply draft is finished by typing "ok".
        using var run = new GameRun();
        var o = Run(run, "wait 4\nclick chatButton\nwait 2\ntype messageInput Hi all\nwait 7\nshow PlayerRequestPopupWindow\nclick acceptButton\nwait 3\nshow chatRoot\nquit\n",
                         "wait 4\nclick chatButton\nwait 4\nclick chatEntryTemplate(Clone)\nclick replyButton\nwait 0.5\nclick chatEntryTemplate(Clone)\nclick addFriendButton\n" +
                         "wait 0.5\ntype FriendRequestPopupWindow/input Pal\nclick FriendRequestPopupWindow/okButton\nwait 0.5\nclick chatEntryTemplate(Clone)\nclick reportButton\n" +
                         "wait 0.5\ntype messageInput ok\nwait 8\nshow chatRoot\nclick friendsButton\nwait 1\nshow FriendsWindow\nquit\n");
        string a = Id(o[0]), b = Id(o[1]);
        // Player a's friend request popup names player b at level 1, the default without a level
        // argument.
        Assert.Contains($"text \"wants to be your friend\"\n  entry\n    levelText \"1\"\n    levelImage\n    nameText \"Player {b}\"", o[0]);
        foreach (var output in o)
            Assert.Contains($"messageText \"Player {a}, ok\"", output);
        Assert.Contains($"messageText \"Report on Player {a} received\"", o[1]);
        Assert.Contains($"messageText \"Player {a} accepted your friend request\"", o[1]);
        Assert.Contains($"tagText \"Pal\"\n        nickText \"Player {a}\"", o[1]);
    }

    [Fact]
    public void AClanInviteWhileAFriendRequestAsksIsAnsweredBusyAndAMembersInviteButtonIsOff()
    {
        // "--level 5" starts accounts at the level where the clan tests expect the clan button.
        using var run = new GameRun("--level 5");
        // The newest line is on top: Bob's second invite and his last click reach Ann's newest message.
        var o = Run(run, "wait 4\nclick chatButton\nwait 2\ntype messageInput Hi all\nwait 9\nshow PlayerRequestPopupWindow\nclick acceptButton\nwait 1\n" +
                         "type messageInput Hi again\nwait 8\nshow PlayerRequestPopupWindow\nclick acceptButton\nwait 2\ntype messageInput In\nwait 3\n" +
                         "click clanButton\nwait 1\nshow members\nquit\n",
                         "wait 4\nclick clanButton\nwait 1\ncall ClanPage ShowCreateForm\ntype InputName Chatters\ntype InputTag CHT\ncall ClanPage CreateClan\nwait 1\n" +
                         "call ClanWindow Close\nclick chatButton\nwait 3\nclick chatEntryTemplate(Clone)\nclick addFriendButton\nwait 0.5\n" +
                         "click FriendRequestPopupWindow/okButton\nwait 1\nclick chatEntryTemplate(Clone)\nclick inviteToClanButton\nwait 11\n" +
                         "click chatEntryTemplate(Clone)\nclick inviteToClanButton\nwait 7\nclick chatEntryTemplate(Clone)\nshow inviteToClanButton\n" +
                         "click inviteToClanButton\nwait 2\nshow chatRoot\nquit\n");
        var a = Id(o[0]);
        Assert.Contains("text \"wants to be your friend\"", o[0]);
        Assert.Contains("text \"invites you to join a clan\"", o[0]);
        Assert.Contains("members \"2/30\"", o[0]);
        // Only the last shown chatRoot of player b is checked, so the busy and accepted answers
        // must still be in the final list.
        var chat = o[1].Substring(o[1].LastIndexOf("> show chatRoot"));
        Assert.Contains($"messageText \"Player {a} is busy\"", chat);
        Assert.Contains($"messageText \"Player {a} accepted your clan invitation\"", chat);
        // After Ann accepts, the popup on her line shows its invite button turned off.
        Assert.Contains("inviteToClanButton [button off]", o[1]);
        // Two invites are reported as sent: the one answered busy and the later accepted one.
        Assert.Equal(2, Regex.Matches(chat, "Invitation for clan membership sent").Count);
    }

    [Fact]
    public void ClosingTheChatClosesItsSocketAndADroppedOneShowsDisconnected()
    {
        using var run = new GameRun("--level 5");
        run.Prefs("a", Done);
        run.Prefs("b", Done);
        // Once a's chat is closed, b's request reaches a only as a packet, which names b without the clan tag the chat adds.
        var a = run.StartPlayer("a", "wait 4\nclick chatButton\nwait 2\ntype messageInput bye\nwait 1\ncall ChatWindow Close\nwait 7\nshow PlayerRequestPopupWindow\n" +
                                     "click chatButton\nwait 10\nshow ChatWindow\nquit\n");
        var b = run.Play("b", "wait 4\nclick clanButton\nwait 1\ncall ClanPage ShowCreateForm\ntype InputName Chatters\ntype InputTag CHT\ncall ClanPage CreateClan\nwait 1\n" +
                              "call ClanWindow Close\nclick chatButton\nwait 3\nclick chatEntryTemplate(Clone)\nclick addFriendButton\nwait 0.5\nclick FriendRequestPopupWindow/okButton\nwait 1\nquit\n");
        // Play returns when b's script of roughly 10.5 s ends; six more seconds puts the server
        // stop after a reopens the chat (about 14 s into its script) and before its final show
        // (about 24 s), so the reopened socket drops.
        Thread.Sleep(6000);
        run.StopServer();
        var output = GameRun.Output(a);
        // The request seen outside the chat shows level 5 and the bare player name.
        Assert.Contains($"text \"wants to be your friend\"\n  entry\n    levelText \"5\"\n    levelImage\n    nameText \"Player {Id(b)}\"", output);
        // Only the final ChatWindow show is searched, the one taken after the server stopped.
        Assert.Contains("disconnectedUI", output.Substring(output.LastIndexOf("show ChatWindow")));
    }

    // A chat window with an eu room, awake and started.
    static ChatWindow NewWindow()
    {
        var window = new GameObject("Chat", typeof(RectTransform));
        // The object stays inactive while components are added, so Awake runs only on
        // SetActive(true), after the eu selector child exists with its _cluster set.
        window.SetActive(false);
        var chat = window.AddComponent<ChatWindow>();
        var room = new GameObject("eu", typeof(RectTransform), typeof(ChatRoomSelector));
        Engine.SetField(room.GetComponent<ChatRoomSelector>(), "_cluster", ClusterType.eu);
        room.transform.SetParent(window.transform, false);
        window.SetActive(true);
        // One frame lets Start run before the window is handed back.
        Engine.Frame();
        return chat;
    }

    [Fact]
    public void AChatClosedWhileItsSocketConnectsNeverJoins()
    {
        var port = GameRun.FreePort();
        var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        // The chat server answers the handshake only once the window has closed, then waits for the join.
        var closed = new TaskCompletionSource();
        var received = Task.Run(async () =>
        {
            // Waits for the client's handshake request, then holds the upgrade until the window
            // has closed.
            var context = await http.GetContextAsync();
            await closed.Task;
            var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            var buffer = new byte[1024];
            // The first text the client sends; a join would arrive here.
            var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
            return System.Text.Encoding.UTF8.GetString(buffer, 0, result.Count);
        });

        var chat = NewWindow();
        chat.SetConfig(new Network.ChatConfig { uri = $"ws://127.0.0.1:{port}/", rooms = "eu" });
        // Opening and closing right away, before the socket finishes connecting.
        typeof(ChatWindow).GetMethod("OnOpening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(chat, null);
        typeof(ChatWindow).GetMethod("OnClosing", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(chat, null);
        closed.SetResult();
        // Pumps up to 60 frames about 15 ms apart, stopping early once the server task ends.
        for (var i = 0; i < 60 && !received.IsCompleted; i++)
        {
            Engine.Frame();
            Thread.Sleep(15);
        }
        // Passes if the server task failed, is still waiting, or received text without "join".
        Assert.False(received.IsCompletedSuccessfully && received.Result.Contains("join"));
        http.Stop();
        Object.Destroy(chat.gameObject);
        Engine.Frame();
    }

    [Fact]
    public void LinesAreRoutedByActionAndTheListKeepsTheNewest51OnTop()
    {
        var chat = NewWindow();
        var receive = typeof(ChatWindow).GetMethod("OnMessageReceived", BindingFlags.NonPublic | BindingFlags.Instance);
        for (var i = 1; i <= 60; i++)
        {
            // Each round sends one "message" line and one "friendAnswer"; only the message lines
            // are expected in the list.
            receive.Invoke(chat, new object[] { null, $"{{\"action\":\"message\",\"name\":\"P{i}\",\"message\":\"line {i}\",\"userId\":{i},\"level\":1}}" });
            receive.Invoke(chat, new object[] { null, $"{{\"action\":\"friendAnswer\",\"name\":\"P{i}\",\"message\":\"other {i}\"}}" });
        }
        Engine.Frame();
        var lines = chat.GetComponentsInChildren<ChatEntry>().Select(e => e.GetComponentsInChildren<UnityEngine.UI.Text>().First(t => t.name == "messageText").text).ToArray();
        Assert.Equal(Enumerable.Range(10, 51).Reverse().Select(i => "line " + i), lines);
        Object.Destroy(chat.gameObject);
        Engine.Frame();
    }
}
