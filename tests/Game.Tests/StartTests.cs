/*
 * Tests for the game's start. Each test starts a GameRun, sometimes with server arguments, sets
 * the player's prefs and runs a script, then asserts on the printed output. Some tests stop and
 * restart the server while a player runs, or answer the server-list URL with their own
 * HttpListener.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>Issue: the start. Each test runs the server stand-in and a player as a person would.</summary>
public class StartTests
{
    const string Done = "{\"ints\":{\"TutorialComplete\":1}}";

    static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void SkippingTheTutorialShowsTheMenuConnectedToARoom()
    {
        using var run = new GameRun();
        // Without prefs the tutorial shows; the skip leads to the menu.
        var output = run.Play("p", "wait 1\ncall TutorialFadePanel OnTutorialSkipButton\nwait 4\nshow GameStartPanel\nquit\n");
        Assert.Contains("Player ID:", output);
        Assert.Contains("title \"Room online: ", output);
        Assert.Contains("NickInput", output);
        Assert.Contains("Label \"Play\"", output);
        Assert.Contains("text \"Server 1, room 1: ", output);
        // Both servers' rooms are listed.
        Assert.Contains("text \"Server 2, room 1: ", output);
    }

    [Fact]
    public void ChoosingAnotherRoomReconnectsToIt()
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        // The Team tab lists the rooms; clicking a cloned line changes the Play button to Connect
        // until the player reconnects.
        var output = run.Play("p", "wait 4\nclick TabsRoot/Team\nwait 0.5\nshow serverListRoot\nclick serverLineTemplate(Clone)\nwait 0.5\nshow PlayButton\n" +
                                   "call GameStartPanel OnPlayClick\nwait 3\nshow PlayButton\nquit\n");
        Assert.Contains("text \"Server 1, room 2: ", output);
        Assert.Contains("Flag", output);
        Assert.Contains("Label \"Connect\"", output);
        // Two logins: the first start and the reconnect to the chosen room.
        Assert.Equal(2, Count(output, "Player ID:"));
        Assert.EndsWith("Label \"Play\"", output.Substring(0, output.LastIndexOf("> quit")).TrimEnd());
    }

    [Fact]
    public void TheChosenServersRoomIsJoinedAndItsLineMarked()
    {
        using var run = new GameRun();
        // DesiredCluster 3 picks a room on server 2.
        run.Prefs("p", "{\"ints\":{\"TutorialComplete\":1,\"DesiredCluster\":3}}");
        var output = run.Play("p", "wait 4\nshow serverListRoot\ncall serverLineTemplate(Clone) get_color\nquit\n");
        Assert.Contains("serverListRoot\n  serverLineTemplate(Clone)\n    Flag\n    text \"Server 2, room 1: ", output);
        // The joined line's color prints as pure green.
        Assert.Contains("\nRGBA(0.000, 1.000, 0.000, 1.000)", output);
    }

    [Fact]
    public void TheNickIsKeptForTheNextStart()
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        // Typing sets the input, and OnNickChange stores it for the second start.
        run.Play("p", "wait 1\ntype NickInput Zed\ncall GameStartPanel OnNickChange\nquit\n");
        Assert.Contains("NickInput \"Zed\"", run.Play("p", "wait 1\nshow NickInput\nquit\n"));
    }

    [Fact]
    public void ALostServerIsRetriedAndReconnected()
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        // The player runs in the background. The server stops at about 5 s and restarts at about
        // 17 s, so the first title show (at 16 s) falls in the outage and the second (at 28 s)
        // comes after the restart.
        var player = run.StartPlayer("p", "wait 4\nwait 12\nshow title\nwait 12\nshow title\nquit\n");
        Thread.Sleep(5000);
        run.StopServer();
        Thread.Sleep(12000);
        run.StartServer();
        var output = GameRun.Output(player);
        Assert.Matches("title \"No connection to server, retry in \\d+\"", output);
        Assert.Equal(2, Count(output, "Player ID:"));
        Assert.EndsWith("\"", output.Substring(0, output.LastIndexOf("> quit")).TrimEnd());
        // Only the output after the last show title is checked.
        Assert.Contains("title \"Room online: ", output.Substring(output.LastIndexOf("show title")));
    }

    [Theory]
    [InlineData("--min-bundle 20")]
    [InlineData("--login-protocol 18")]
    public void AnOlderClientIsAskedToUpdateAndOkQuits(string serverArgs)
    {
        // The arguments make the server reject this client as too old.
        using var run = new GameRun(serverArgs);
        run.Prefs("p", Done);
        var output = run.Play("p", "wait 4\nshow CommonPopupWindow\nclick CommonPopupWindow/okButton\nwait 1\nshow title\nquit\n");
        Assert.Contains("text \"A new version is available. Please update the game.\"", output);
        // OK quits the game, so the later show command never runs.
        Assert.DoesNotContain("> show title", output);
    }

    [Fact]
    public void ServerListErrorsShowInTheTitle()
    {
        using (var run = new GameRun())
        {
            run.Prefs("p", Done);
            // With the server stopped, the list cannot be fetched and the title counts down to a
            // retry.
            run.StopServer();
            Assert.Matches("title \"No connection to server, retry in \\d+\"", run.Play("p", "wait 3\nshow title\nquit\n"));
        }
        // With no servers, the list reports every server offline.
        using (var run = new GameRun("--servers 0"))
        {
            run.Prefs("p", Done);
            Assert.Contains("title \"All servers offline, please try later\"", run.Play("p", "wait 3\nshow title\nquit\n"));
        }
    }

    [Fact]
    public void AGameServerThatCannotBeReachedBeforeTheFirstRoomIsRetriedWithoutAnError()
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        // The list stays served here; the game servers it names are gone.
        var list = Encoding.UTF8.GetBytes(new HttpClient().GetStringAsync(run.ServerListUrl + "?bundleCode=19").Result);
        run.StopServer();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{run.HttpPort}/");
        http.Start();
        Task.Run(() =>
        {
            // Serves the saved list for every request on the run's HTTP port until the process
            // ends.
            for (var context = http.GetContext(); ; context = http.GetContext())
            {
                context.Response.OutputStream.Write(list);
                context.Response.Close();
            }
        });
        // Tried at once, then every 10 s: each failed try is told to the game.
        var output = run.Play("p", "wait 16\nquit\n");
        // In 16 s, tries come at about 0 s and 10 s, and a third may land at the end, hence 2 to 3
        // disconnects.
        Assert.InRange(Count(output, "GameBoard::OnDisconnect() clearing"), 2, 3);
        Assert.DoesNotContain("NullReferenceException", output);
    }
}
