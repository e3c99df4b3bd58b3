/*
 * Tests the account tab and the account linker in two ways. The first tests start the game as a
 * separate program through GameRun, seed its prefs with Done, give the social sign-in stubs a user
 * through environment variables, run a script of waits, clicks and shows, and match the listings
 * the game prints after each echoed command. The later tests boot the game once inside this test
 * process, swap NetworkManager's socket by reflection for a Socket that records every packet,
 * start an AccountLinker directly and feed it server packets. Those tests share the static _engine
 * and _socket, so each must call Connect before StartLink, and again after a close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GameServer;
using UI.Windows.Popups;
using UnityEngine;
using Xunit;

/// <summary>Issue: accounts. Jobs through the programs; then the linker's branches on the game booted in this process.</summary>
public class AccountTests
{
    /// <summary>
    /// PlayerPrefs contents with only TutorialComplete set; Play passes it to run.Prefs for each
    /// scripted run, and Connect writes it as PlayerPrefs.json before the in-process boot.
    /// </summary>
    const string Done = "{\"ints\":{\"TutorialComplete\":1}}";
    /// <summary>
    /// Script prefix shared by the tab tests, one command per line: it waits 3 s, opens the
    /// settings through GameStartPanel.SettingsClick and clicks the Account tab, pausing 0.5 s
    /// between steps.
    /// </summary>
    const string Tab = "wait 3\ncall GameStartPanel SettingsClick\nwait 0.5\nclick TabsRoot/Account\nwait 0.5\n";

    /// <summary>
    /// Pairs the arguments as key, value: Env("A", "1", "B", "2") gives {A: 1, B: 2}. With an odd
    /// count the last key is dropped because pairs.Length / 2 rounds down, and a repeated key makes
    /// ToDictionary throw.
    /// </summary>
    static Dictionary<string, string> Env(params string[] pairs) =>
        Enumerable.Range(0, pairs.Length / 2).ToDictionary(i => pairs[2 * i], i => pairs[2 * i + 1]);

    /// <summary>
    /// Hands Done to run.Prefs for the folder right before the run; the second run of the first
    /// test skips this by calling run.Play directly.
    /// </summary>
    static string Play(GameRun run, string folder, string script, Dictionary<string, string> env = null)
    {
        run.Prefs(folder, Done);
        return run.Play(folder, script, env);
    }

    /// <summary>
    /// The game echoes each script command after "&gt; ", so this returns the output from the last
    /// echo of command onward: for "x\n&gt; show A\nA ..." and "show A" it starts at "&gt; show A".
    /// If the command was never echoed, LastIndexOf gives -1 and Substring throws, failing the
    /// test.
    /// </summary>
    static string After(string output, string command) => output.Substring(output.LastIndexOf("> " + command));

    [Fact]
    public void TheAccountTabShowsTheRowsLinkedAsTheServerSays()
    {
        using var run = new GameRun();
        // The first run links VK in folder p and quits; the second run of the same folder, with no
        // VK variables and no Prefs call, must still list the link, so the link outlives that
        // process.
        Play(run, "p", Tab + "click SettingsVKAccountUI/linkButton\nwait 1\nquit\n", Env("VK_USER_ID", "vk1", "VK_USER_NAME", "Ann Lee"));
        var rows = After(run.Play("p", Tab + "show panelAccounts\nquit\n"), "show panelAccounts");
        // An unlinked row shows an empty networkDesc and a linkButton; the linked VK row shows
        // instead the VK_USER_NAME and VK_USER_ID given to the first run.
        Assert.Matches("SettingsFacebookAccountUI\\s+networkDesc \"\"\\s+linkButton \\[button\\]", rows);
        Assert.Matches("SettingsVKAccountUI\\s+userNameText \"Ann Lee\"\\s+userIdText \"vk1\"\\s+unlinkButton \\[button\\]", rows);
        Assert.Matches("SettingsTwitterAccountUI\\s+networkDesc \"\"\\s+linkButton", rows);
        // Only the Facebook, VK and Twitter rows are expected; the two platform rows must not
        // appear at all.
        Assert.DoesNotContain("GooglePlay", rows);
        Assert.DoesNotContain("AppleGameCenter", rows);
    }

    [Fact]
    public void LinkingANewIdShowsTheNameAndId()
    {
        using var run = new GameRun();
        // The link completes within the same run, one second after the click, with the Facebook
        // user set by FB_USER_ID and FB_USER_NAME.
        var output = Play(run, "p", Tab + "click SettingsFacebookAccountUI/linkButton\nwait 1\nshow SettingsFacebookAccountUI\nquit\n",
            Env("FB_USER_ID", "fb1", "FB_USER_NAME", "Ann Lee"));
        Assert.Matches("SettingsFacebookAccountUI\\s+userNameText \"Ann Lee\"\\s+userIdText \"fb1\"\\s+unlinkButton", After(output, "show SettingsFacebookAccountUI"));
    }

    [Fact]
    public void AnIdHeldByAnotherAccountAsksWhichToKeepAndTheOtherIsPlayedWithItsKey()
    {
        using var run = new GameRun();
        // Folders a and b are two separate players signing in with the same VK id vk5, so the
        // second link finds the id already held by a.
        var vk = Env("VK_USER_ID", "vk5", "VK_USER_NAME", "Ann Lee");
        var first = Play(run, "a", Tab + "click SettingsVKAccountUI/linkButton\nwait 1\nquit\n", vk);
        // Reads player a's numeric id from the first run's "Player ID: " line, so the switch can
        // be checked against it.
        var id = Regex.Match(first, "Player ID: (\\d+)").Groups[1].Value;

        // Same levels: keeping this account is not offered; while the popup asks, the progress panel stays.
        // The switch reconnects, which closes the settings; reopened, they show the linked row.
        var output = Play(run, "b", Tab + "click SettingsVKAccountUI/linkButton\nwait 1\nshow AccountPage\nshow AccountMergePopupWindow\n" +
                                      "click AccountMergePopupWindow/acceptRemoteButton\n" + Tab + "show SettingsVKAccountUI\nquit\n", vk);
        Assert.Matches("panelProccess\\s+progressText \"Linking your VK account...\"", After(output, "show AccountPage"));
        Assert.Matches("AccountMergePopupWindow\\s+acceptRemoteButton \\[button\\]\\s+cancelButton", output);
        // The merge popup lists only the remote button and cancel, and the remote button names the
        // other account's level, 1 here.
        Assert.Contains("acceptRemoteButtonText \"Use the linked account (level 1)\"", output);
        // Everything after the accept click covers the reconnect and the reopened tab: the Player
        // ID printed there must be a's and the VK row linked to vk5.
        var after = After(output, "click AccountMergePopupWindow/acceptRemoteButton");
        Assert.Contains("Player ID: " + id, after);
        Assert.Matches("userIdText \"vk5\"\\s+unlinkButton", after);
    }

    [Fact]
    public void ACancelledSignInReturnsToTheMainPanelAndSendsNothing()
    {
        using var run = new GameRun();
        // No sign-in variables are set, so the VK and Twitter stubs answer cancelled, and Facebook
        // is expected to do the same; none of the three links may reach the server.
        var output = Play(run, "p", Tab + "click SettingsVKAccountUI/linkButton\nclick SettingsFacebookAccountUI/linkButton\n" +
                                    "click SettingsTwitterAccountUI/linkButton\nwait 1\nshow AccountPage\nquit\n");
        var page = After(output, "show AccountPage");
        // All three rows still offer linkButton, the progress panel is gone, and no
        // LinkAccountResult appears anywhere in the output.
        Assert.Equal(3, Regex.Matches(page, "linkButton \\[button\\]").Count);
        Assert.DoesNotContain("panelProccess", page);
        Assert.DoesNotContain("LinkAccountResult", output);
    }

    [Fact]
    public void UnlinkingGoesBackToLinkButTheLastLinkIsRefused()
    {
        using var run = new GameRun();
        // Two links first (VK, then Facebook), so one unlink is allowed; once VK is unlinked
        // Facebook is the only link left and its unlink must be refused with the common popup.
        var output = Play(run, "p", Tab + "click SettingsVKAccountUI/linkButton\nwait 1\nclick SettingsFacebookAccountUI/linkButton\nwait 1\n" +
                                    "click SettingsVKAccountUI/unlinkButton\nwait 1\nshow SettingsVKAccountUI\n" +
                                    "click SettingsFacebookAccountUI/unlinkButton\nwait 1\nshow SettingsFacebookAccountUI\nshow CommonPopupWindow\nquit\n",
            Env("VK_USER_ID", "vk1", "VK_USER_NAME", "Ann Lee", "FB_USER_ID", "fb1", "FB_USER_NAME", "Ann Fb"));
        Assert.Matches("SettingsVKAccountUI\\s+networkDesc \"\"\\s+linkButton", After(output, "show SettingsVKAccountUI"));
        // The refused unlink leaves the Facebook row linked with its id.
        Assert.Matches("userIdText \"fb1\"\\s+unlinkButton", After(output, "show SettingsFacebookAccountUI"));
        Assert.Contains("text \"You can't unlink your last account.\"", After(output, "show CommonPopupWindow"));
    }

    [Fact]
    public void TwitterLinksAndUnlinksLikeTheOthers()
    {
        using var run = new GameRun();
        // VK is linked first so that unlinking Twitter is not refused as the last link.
        var output = Play(run, "p", Tab + "click SettingsVKAccountUI/linkButton\nwait 1\nclick SettingsTwitterAccountUI/linkButton\nwait 1\n" +
                                    "show SettingsTwitterAccountUI\nclick SettingsTwitterAccountUI/unlinkButton\nwait 1\nshow SettingsTwitterAccountUI\nquit\n",
            Env("VK_USER_ID", "vk1", "VK_USER_NAME", "Ann Lee", "TW_USER_ID", "tw1", "TW_USER_NAME", "ann_tw"));
        // Splitting on the echo puts the text before the first show in [0], the first listing
        // (linked) in [1] and the second listing (after the unlink) in [2].
        var shows = output.Split("> show SettingsTwitterAccountUI");
        Assert.Matches("userNameText \"ann_tw\"\\s+userIdText \"tw1\"\\s+unlinkButton", shows[1]);
        Assert.Matches("SettingsTwitterAccountUI\\s+networkDesc \"\"\\s+linkButton", shows[2]);
    }

    [Fact]
    public void SocialLinkButtonsOpenTheCommunityPageOrTheStore()
    {
        using var run = new GameRun();
        // No sign-in is needed: the three SocialLinks buttons are clicked after 2 s and each
        // prints what it opens; the store line comes from the NPBinding.Utility stub's
        // Console.WriteLine.
        var output = Play(run, "p", "wait 2\nclick SocialLinks/Vkontakte\nclick SocialLinks/Facebook\nclick SocialLinks/Google\nquit\n");
        Assert.Contains("OpenURL: https://vk.com/samplegamecommunity", output);
        Assert.Contains("OpenURL: https://www.facebook.com/SampleGamePage", output);
        Assert.Contains("OpenStoreLink: GOOGLE_APP_ID_PLACEHOLDER", output);
    }

    // ---- The linker's branches: the game booted here, its socket replaced by one that records what is sent.

    sealed class Socket : INetworkSocket
    {
        /// <summary>
        /// Every packet sent through this socket, as the bytes it would put on the wire, in send
        /// order; StartLink clears it.
        /// </summary>
        public readonly List<byte[]> Sent = new List<byte[]>();
        /// <summary>
        /// Set false by Close; from then on SocketConnected is false and SendPacket reports failure
        /// while still recording the packet.
        /// </summary>
        private bool _open = true;

        public Socket(Red.RContainer container) : base(container) { }
        public override bool SocketConnected() => _open;
        public override void Connect(Network.ServerConfig server) { }

        public override bool SendPacket(INetOutPacket packet)
        {
            // Writes the packet twice, first into PacketSizeCalculator to learn its length, then
            // into a buffer of exactly that size, so each recorded array has the packet's full
            // layout, length bytes included.
            var size = new PacketSizeCalculator();
            packet.Write(size);
            var data = new ByteArrayOutputStream(size.PacketSize);
            packet.Write(data);
            Sent.Add(data.GetData());
            // Returning _open makes a send on a closed socket fail, which the disconnect test
            // expects to cancel the link at once.
            return _open;
        }

        public override void Close(NetDisconnectReason reason)
        {
            // Stores the reason in the base field and marks the socket closed before SocketError
            // runs, so anything SocketError reaches already sees a closed socket.
            disconnectReason = reason;
            _open = false;
            SocketError("closed");
        }

        /// <summary>
        /// Frames built by WireWriter and Packets start with a two-byte length, which is dropped
        /// before the base parser reads the packet.
        /// </summary>
        public void Receive(byte[] frame) => ProcessPacketBuffer(frame.Skip(2).ToArray());
    }

    class Link
    {
        /// <summary>
        /// Null until the linker fires a callback; then "linked" or "cancelled", whichever fired
        /// last.
        /// </summary>
        public string Result;
    }

    /// <summary>
    /// The engine's SynchronizationContext from the single boot; every Connect reinstalls it, so
    /// work the game posts goes to the same engine whichever thread runs the test.
    /// </summary>
    static SynchronizationContext _engine;
    /// <summary>
    /// The current recording socket; Connect replaces it, so a socket closed in one step is not
    /// reused after the next Connect.
    /// </summary>
    static Socket _socket;

    /// <summary>
    /// Runs at least one engine frame, then another every 15 ms until until() holds or the seconds
    /// pass. It returns quietly on timeout, leaving the assert that follows to fail; with () =&gt;
    /// false it simply runs frames for the whole time.
    /// </summary>
    static void Frames(Func<bool> until, double seconds = 3)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        do
        {
            Engine.Frame();
            Thread.Sleep(15);
        } while (!until() && DateTime.UtcNow < end);
    }

    // Boots the game once (no server list: it stays offline) and puts a fresh recording socket under NetworkManager.
    static void Connect()
    {
        // _engine stays set after the first boot, so later calls skip straight to the socket swap.
        if (_engine == null)
        {
            var dir = Path.Combine(Path.GetTempPath(), "accounttests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), Done);
            // A fresh temp folder becomes the working directory of the whole test process, so the
            // PlayerPrefs.json written there is the one the game finds, with only the tutorial
            // done.
            Directory.SetCurrentDirectory(dir);
            Environment.SetEnvironmentVariable("SERVER_LIST_URL", "http://127.0.0.1:9/serverlist.php");
            Environment.SetEnvironmentVariable("CONNECTIVITY_PING_IP", "127.0.0.1");
            Engine.Boot(typeof(App).Assembly);
            // Captures whatever context Boot left current; frames and packets of later tests run
            // under it.
            _engine = SynchronizationContext.Current;
            // One second of frames lets the booted game settle before the first socket swap.
            Frames(() => false, 1);
        }
        SynchronizationContext.SetSynchronizationContext(_engine);
        var manager = NetworkManager.Instance;
        var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        // NetworkManager's private _container and _socket are reached by reflection; if either is
        // renamed, GetField returns null and this line throws.
        _socket = new Socket((Red.RContainer) typeof(NetworkManager).GetField("_container", flags).GetValue(manager));
        // Wires the new socket's events to NetworkManager's private NetworkDisconnected and
        // ProcessPacketHooks, as the manager's own socket would be, so disconnects and packet
        // hooks reach the game.
        _socket.OnNetworkDisconnected += (Action<INetworkSocket, NetState>) Delegate.CreateDelegate(typeof(Action<INetworkSocket, NetState>), manager, "NetworkDisconnected");
        _socket.OnPostProcessPacket += (Action<Packet>) Delegate.CreateDelegate(typeof(Action<Packet>), manager, "ProcessPacketHooks");
        typeof(NetworkManager).GetField("_socket", flags).SetValue(manager, _socket);
        // In a room, as when the settings are open (a disconnect clears the leaderboard, awake from then on).
        _socket.Receive(new WireWriter(Op.RoomJoined).D(1).D(0).D(2000).ToFrame());
        // A few frames so the room-join packet is handled before a test starts a link.
        Frames(() => false, 0.2);
    }

    static Link StartLink()
    {
        var link = new Link();
        // A new AccountLinker per link, so only this Link receives its callbacks.
        var linker = new AccountLinker();
        linker.LinkerSuccessCallback += () => link.Result = "linked";
        linker.LinkerCanceledCallback += () => link.Result = "cancelled";
        // Cleared just before the start, so Sent() lists only this link's packets; the link is a
        // Twitter link for tw1 that the answers below steer.
        _socket.Sent.Clear();
        linker.ProccessAccountLink(RequestLinkAccount.SocialType.SOCIAL_TW, "tw1", "token", "Ann");
        return link;
    }

    // The action byte of each RequestLinkAccount sent (after the length and 04 08).
    static string Sent() => string.Join(",", _socket.Sent.Where(d => d[2] == 4 && d[3] == 8).Select(d => ((RequestLinkAccount.ActionType) d[4]).ToString()));

    /// <summary>
    /// Feeds a LinkAccountResult as if from the server; level is the other account's level shown in
    /// the merge popup, and key, when not empty, names the account to play next.
    /// </summary>
    static void Answer(LinkResult result, int level = 1, string key = "") => _socket.Receive(Packets.LinkAccountResult(result, level, key));

    /// <summary>
    /// An empty GameAccountInfo; a link only ends once this has arrived as well as the result.
    /// </summary>
    static void AccountInfo() => _socket.Receive(Packets.GameAccountInfo(new Account()));

    // Closed windows sleep, so they are looked for among the canvas's inactive children too.
    static T Window<T>() where T : Component => GameObject.Find("Canvas").GetComponentsInChildren<T>(true)[0];

    /// <summary>
    /// True only while the popup's UICanvas is in the Opened stage, not while it opens or closes.
    /// </summary>
    static bool Opened(Component popup) => popup.GetComponent<UI.Core.UICanvas>().Contract.State.Value == UI.Core.CanvasStage.Opened;

    [Fact]
    public void TheDryRunAnswerPicksTheNextStep()
    {
        Connect();
        var link = StartLink();
        // A NotExists answer to the dry run makes the linker send ADD, so the recorded actions
        // read DRY_RUN,ADD.
        Answer(LinkResult.NotExists);
        Frames(() => Sent() == "DRY_RUN,ADD");
        Assert.Equal("DRY_RUN,ADD", Sent());

        // Exists: the merge popup; keeping this account is offered only above the other's level.
        GameBoard.accInfo.level = 5;
        // Closed windows are inactive, so Window finds the merge popup before it opens; its local
        // button is private and read by reflection.
        var merge = Window<AccountMergePopupWindow>();
        var acceptLocal = (Component) typeof(AccountMergePopupWindow).GetField("_acceptLocalButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(merge);
        // Own level is 5: a remote of level 4 shows the keep-local button, and choice 1 sends
        // ACCEPT_LOCAL; a remote of 5 hides it, and choice 2 sends ACCEPT_REMOTE.
        foreach (var (remote, choice, next) in new[] {(4, 1, "ACCEPT_LOCAL"), (5, 2, "ACCEPT_REMOTE")})
        {
            StartLink();
            Answer(LinkResult.Exists, remote);
            Frames(() => Opened(merge));
            Assert.Equal(remote < 5, acceptLocal.gameObject.activeSelf);
            merge.Close(choice);
            Frames(() => Sent().EndsWith(next));
            Assert.Equal("DRY_RUN," + next, Sent());
            // Waits for the popup to finish closing, so the next pass's Opened wait sees it reopen
            // rather than the old one still open.
            Frames(() => !Opened(merge), 1);
        }

        // Swap: the common popup; Ok swaps, Cancel cancels.
        var common = Window<CommonPopupWindow>();
        // Ok sends SWAP and leaves the result null for now; Cancel sends nothing after the dry run
        // and cancels the link.
        foreach (var (choice, next, result) in new[] {((int) CommonPopupResult.Ok, "DRY_RUN,SWAP", null), ((int) CommonPopupResult.Cancel, "DRY_RUN", "cancelled")})
        {
            link = StartLink();
            Answer(LinkResult.Swap, 3);
            Frames(() => Opened(common));
            common.Close(choice);
            // Waits for both conditions together, one second at most.
            Frames(() => Sent() == next && link.Result == result, 1);
            Assert.Equal(next, Sent());
            Assert.Equal(result, link.Result);
            Frames(() => !Opened(common), 1);
        }

        link = StartLink();
        // An Error answer to the dry run cancels at once, and nothing follows DRY_RUN.
        Answer(LinkResult.Error);
        Frames(() => link.Result != null);
        Assert.Equal("cancelled", link.Result);
        Assert.Equal("DRY_RUN", Sent());
    }

    [Fact]
    public void ALinkEndsOnlyOnceBothItsResultAndTheAccountInfoArrive()
    {
        Connect();
        // Both orders: the result first and then the account info, and the reverse.
        foreach (var resultFirst in new[] {true, false})
        {
            var link = StartLink();
            Answer(LinkResult.NotExists);
            Frames(() => Sent() == "DRY_RUN,ADD");
            if (resultFirst) Answer(LinkResult.Linked); else AccountInfo();
            // 0.3 s with only one of the two pieces must pass with no result.
            Frames(() => link.Result != null, 0.3);
            Assert.Null(link.Result);
            if (resultFirst) AccountInfo(); else Answer(LinkResult.Linked);
            Frames(() => link.Result != null);
            Assert.Equal("linked", link.Result);
        }

        // A key: another account is played now; it is saved and the game disconnects to log in with it.
        var other = StartLink();
        Answer(LinkResult.NotExists);
        Frames(() => Sent() == "DRY_RUN,ADD");
        // Level 2 and key "other-key"; the wait below ends when the game closes the socket to log
        // in with that key.
        Answer(LinkResult.Linked, 2, "other-key");
        AccountInfo();
        Frames(() => !_socket.SocketConnected());
        Assert.Equal("linked", other.Result);
        Assert.Equal("other-key", SettingsManager.userAccessToken);
        Assert.False(_socket.SocketConnected());
    }

    [Fact]
    public void ADisconnectOrARefusalCancelsTheLink()
    {
        Connect();
        var link = StartLink();
        // A disconnect while the dry-run answer is still awaited cancels the link.
        _socket.Close(NetDisconnectReason.SocketError);
        Frames(() => link.Result != null);
        Assert.Equal("cancelled", link.Result);

        // Close left the socket down, so Connect installs a fresh open one before the next link.
        Connect();
        link = StartLink();
        Answer(LinkResult.NotExists);
        Frames(() => Sent() == "DRY_RUN,ADD");
        _socket.Close(NetDisconnectReason.SocketError);
        Frames(() => link.Result != null);
        Assert.Equal("cancelled", link.Result);

        // A send on a closed socket cancels at once.
        link = StartLink();
        // No Connect happens before this link: the closed socket is still in place, so the first
        // SendPacket returns false and the link is cancelled inside StartLink itself, before any
        // frame runs.
        Assert.Equal("cancelled", link.Result);

        // A fresh socket again, then the link fails at its second step: an Error after ADD cancels
        // too.
        Connect();
        link = StartLink();
        Answer(LinkResult.NotExists);
        Frames(() => Sent() == "DRY_RUN,ADD");
        Answer(LinkResult.Error);
        Frames(() => link.Result != null);
        Assert.Equal("cancelled", link.Result);

        // The refused link is over: a disconnect after it cancels nothing more.
        link.Result = null;
        // Result was reset first, so any callback this close triggered would show; 0.5 s of frames
        // must leave it null.
        _socket.Close(NetDisconnectReason.SocketError);
        Frames(() => link.Result != null, 0.5);
        Assert.Null(link.Result);
    }
}
