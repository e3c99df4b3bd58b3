/*
 * Checks settings and status panels first through player programs, then in-process. Player tests
 * start a GameRun, mark the tutorial done and feed a script. Printed then cuts the output at each
 * echo of a command. TwoStarts runs the same folder twice in a row, so anything saved by the first
 * start must show up in the second. The in-process tests compare server and client level
 * thresholds, check the battery-saving levels, and read CSettings back from saved prefs.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ExEvent.PacketsEvents;
using GameServer;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Issue: settings, language, the FPS overlay, the level panel and server messages.</summary>
public class SettingsTests
{
    /// <summary>
    /// With the tutorial marked complete, the control switches take effect, which the last test
    /// shows depend on it.
    /// </summary>
    const string Done = "{\"ints\":{\"TutorialComplete\":1}}";
    /// <summary>
    /// Waits 3 s at the menu before opening settings, then 0.5 s for the window to open.
    /// </summary>
    const string Open = "wait 3\ncall GameStartPanel SettingsClick\nwait 0.5\n";

    // What each run of the command printed, up to the next command.
    static string[] Printed(string output, string command) =>
        output.Split("> " + command + "\n").Skip(1).Select(s => s.Split("> ")[0]).ToArray();

    /// <summary>
    /// A call prints its value as the first line of its block, for example "(0.00, 0.00)".
    /// </summary>
    static string First(string printed) => printed.Split('\n')[0];

    /// <summary>
    /// If the overlay printed no "FPS:" number, int.Parse gets an empty string and throws.
    /// </summary>
    static int Fps(string shown) => int.Parse(Regex.Match(shown, "FPS: (\\d+)").Groups[1].Value);

    /// <summary>
    /// The second player starts only after the first has exited, in the same folder and against the
    /// same server.
    /// </summary>
    static (string, string) TwoStarts(string first, string second)
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        return (run.Play("p", first + "quit\n"), run.Play("p", second + "quit\n"));
    }

    [Fact]
    public void TheSettingsWindowOpensClosesAndClosesItselfWhenTheConnectionDrops()
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        var player = run.StartPlayer("p", Open + "show SettingsWindow\ncall SettingsWindow Close\nwait 0.5\nshow SettingsWindow\n" +
                                          "call GameStartPanel SettingsClick\nwait 0.5\nshow SettingsWindow\nwait 4\nshow SettingsWindow\nquit\n");
        // Reads output line by line up to the echo of "wait 4". The server is stopped at that
        // point, so the connection drops during the wait.
        var seen = "";
        for (var line = ""; line != null && line != "> wait 4"; line = player.StandardOutput.ReadLine())
            seen += line + "\n";
        run.StopServer();
        var shown = Printed(seen + GameRun.Output(player), "show SettingsWindow");
        // The four prints are: opened, closed, reopened, and closed by the dropped connection.
        Assert.Equal(new[] { true, false, true, false }, shown.Select(s => s.StartsWith("SettingsWindow\n")));
    }

    [Fact]
    public void TheFiveTogglesDriveTheOverlayAndTheControlsAndAreKept()
    {
        // Prints the control positions, drags the touch area 40 px right, and prints them again
        // along with the knob.
        const string battle = "call GameStartPanel OnPlayClick\nwait 1.5\nshow GameControlsWindow\ncall joystick/Back get_position\n" +
                              "call splitButtonButton get_position\ndrag Touch 40 0\nwait 0.3\ncall joystick/Back get_position\ncall Knob get_anchoredPosition\n";
        // Only the first start clicks the five toggles. The second start just plays, so identical
        // results in both show the toggles were saved.
        var (first, second) = TwoStarts(Open + "click pingFps/button\nclick handBrake/button\nclick floatingJoystick/button\n" +
                                        "click controlsV2/button\nclick swapControls/button\ncall SettingsWindow Close\nwait 0.5\nshow FpsWindow\n" + battle,
                                        "wait 3\nshow FpsWindow\n" + battle);
        foreach (var output in new[] { first, second })
        {
            Assert.Contains("fps \"FPS: ", Printed(output, "show FpsWindow")[0]);
            var controls = Printed(output, "show GameControlsWindow")[0];
            Assert.Contains("feedButton", controls);
            Assert.DoesNotContain("toucher", controls);
            // The first joystick position is the one printed before the drag, the second the one
            // printed after it.
            Assert.Equal(new[] { "(1130.00, 150.00, 0.00)", "(640.00, 360.00, 0.00)" }, Printed(output, "call joystick/Back get_position").Select(First));
            Assert.Equal("(150.00, 150.00, 0.00)", First(Printed(output, "call splitButtonButton get_position")[0]));
            Assert.Equal("(0.00, 0.00)", First(Printed(output, "call Knob get_anchoredPosition")[0]));
        }
    }

    [Fact]
    public void BatterySavingSetsTheFrameRateTheOverlayShowsItAndItIsKept()
    {
        // The first start turns the overlay on with battery saving 3. The second prints the
        // overlay with the kept setting, sets battery saving to 0, prints again, then turns the
        // overlay off and prints once more.
        var (first, second) = TwoStarts(Open + "click pingFps/button\ncall batterySaving set_value 3\nwait 3.5\nshow FpsWindow\n",
                                        "wait 4\nshow FpsWindow\ncall GameStartPanel SettingsClick\nwait 0.5\ncall batterySaving set_value 0\n" +
                                        "wait 3.5\nshow FpsWindow\nclick pingFps/button\nwait 0.3\nshow FpsWindow\n");
        var shown = Printed(first, "show FpsWindow").Concat(Printed(second, "show FpsWindow")).ToArray();
        // The traffic figure must be between 0.01 and 0.09 mb.
        Assert.Matches("fps \"FPS: \\d+ Ping: \\d+ms Traff: 0\\.0[1-9]mb\"", shown[0]);
        Assert.InRange(Fps(shown[0]), 1, 31);
        Assert.InRange(Fps(shown[1]), 1, 31);
        // Only after battery saving returns to 0 does the frame rate rise above 35.
        Assert.InRange(Fps(shown[2]), 36, 70);
        Assert.DoesNotContain("fps \"FPS", shown[3]);
    }

    [Fact]
    public void TheLanguageButtonsSwitchTheTextsAndTheChoiceIsKept()
    {
        var (first, second) = TwoStarts(Open + "click Russian\nshow settingsTabManager/TabsRoot\nshow ServersListPanel/TabsRoot\n",
                                        "wait 3\nshow ServersListPanel/TabsRoot\ncall GameStartPanel SettingsClick\nwait 0.5\n" +
                                        "click English\nshow settingsTabManager/TabsRoot\nshow ServersListPanel/TabsRoot\n");
        Assert.Contains("text \"Об игре\"", Printed(first, "show settingsTabManager/TabsRoot")[0]);
        // Team tab labels in order: after switching to Russian, at the second start before any
        // click (kept), and after switching to English.
        Assert.Equal(new[] { "Команды", "Команды", "Teams" },
            Printed(first, "show ServersListPanel/TabsRoot").Concat(Printed(second, "show ServersListPanel/TabsRoot"))
                .Select(s => Regex.Match(s, "Team\n +text \"(.*)\"").Groups[1].Value));
        Assert.Contains("text \"About\"", Printed(second, "show settingsTabManager/TabsRoot")[0]);
    }

    [Fact]
    public void AboutShowsThePlayerIdAndTheVersion()
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        // Opened first before the login ends: the texts are those of the login at the next opening.
        var output = run.Play("p", "call GameStartPanel SettingsClick\nwait 0.5\ncall SettingsWindow Close\n" + Open +
                                   "click settingsTabManager/TabsRoot/About\nshow AboutPage\n" +
                                   "click settingsTabManager/TabsRoot/Account\nshow accountLevel\nquit\n");
        // The player id is taken from wherever "Player ID:" is printed, and AboutPage must show
        // the same id.
        var id = Regex.Match(output, "Player ID: (\\d+)").Groups[1].Value;
        Assert.StartsWith($"AboutPage\n  deviceId \"{id}\"\n  appVersion \"App version: 2.1.1\"\n", Printed(output, "show AboutPage")[0]);
        Assert.Equal("accountLevel \"Account level: 1\"", First(Printed(output, "show accountLevel")[0]));
    }

    [Fact]
    public void TheLevelPanelShowsTheLevelsAndProgressOfTheLogin()
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        var output = run.Play("p", "wait 3\nshow LevelPanelUI\ncall progressFg get_localScale\nquit\n");
        Assert.Contains("levelFromText \"1\"\n  levelToText \"2\"\n  levelInfo \"Level 1\"", output);
        // A new login at level 1 with no progress prints an x scale of 0.
        Assert.Equal("(0.00, 1.00, 1.00)", First(Printed(output, "call progressFg get_localScale")[0]));
    }

    [Fact]
    public void TheServerMessageShowsForEightSeconds()
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        var output = run.Play("p", "wait 6\nshow InfoMessage\nwait 7\nshow InfoMessage\nquit\n");
        // The welcome text is shown at 6 s and gone at 13 s. Blocks whose first line isn't
        // InfoMessage map to "".
        Assert.Equal(new[] { "InfoMessage \"" + GameSession.WelcomeText + "\"", "" }, Printed(output, "show InfoMessage").Select(s => First(s).StartsWith("InfoMessage") ? First(s) : ""));
    }

    [Fact]
    public void ServerAndClientAgreeOnLevelThresholdsAndTheBarFillsEachLevel()
    {
        var panel = new GameObject("LevelPanelUI", typeof(LevelPanelUI)).GetComponent<LevelPanelUI>();
        Assert.Equal(5000, Room.LevelEnd(1));
        Assert.Equal(10750, Room.LevelEnd(2));
        // For every level up to 100, one point below LevelEnd is still that level, and LevelEnd
        // itself is the next level.
        for (var level = 1; level <= 100; level++)
        {
            Assert.Equal(level, LevelPanelUI.detectLevel(Room.LevelEnd(level) - 1));
            Assert.Equal(level + 1, LevelPanelUI.detectLevel(Room.LevelEnd(level)));
        }
        // The bar is the fraction of the current level already earned. For example, level 1 runs
        // from 0 to 5000, so 2500 gives 0.5, and level 3 starting at 10750 gives 0.
        foreach (var (level, exp, progress) in new[] { (1, 0L, 0f), (1, 2500L, 0.5f), (3, 10750L, 0f), (3, 14056L, 0.5f), (40, Room.LevelEnd(40) - 1, 1f) })
        {
            panel.OnPlayerInfoUpdated(new PlayerInfo { packet = new MyPlayerInfo { level = level, exp = exp } });
            // Compared to 2 decimal places.
            Assert.Equal(progress, panel.GetComponentsInChildren<Transform>(true).First(t => t.name == "progressFg").localScale.x, 2);
            Assert.Equal((level + 1).ToString(), panel.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == "levelToText").text);
        }
        Object.DestroyImmediate(panel.gameObject);
    }

    [Fact]
    public void BatterySavingLevelsTurnOffDeformationThenFoodEffectsThenHighFrameRate()
    {
        // Levels are ordered by how much they turn off; each level disables one more feature than
        // the level before it.
        var levels = new[] { BatterySavingType.None, BatterySavingType.DeformationDisabled, BatterySavingType.FoodEffectsDisabled, BatterySavingType.FrameRateLimit };
        Assert.Equal(new[] { true, false, false, false }, levels.Select(BatterySavingHelper.IsDeformationEnabled));
        Assert.Equal(new[] { true, true, false, false }, levels.Select(BatterySavingHelper.IsFoodEffectsEnabled));
        Assert.Equal(new[] { true, true, true, false }, levels.Select(BatterySavingHelper.IsHighFps));
    }

    [Fact]
    public void SettingsAreReadBackAtTheNextStartAndTheControlSwitchesWaitForTheTutorial()
    {
        // Gives the test a new empty working directory, restored in finally, so prefs saved here
        // start from nothing.
        var folder = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        try
        {
            // With the tutorial incomplete, the switches can be on while the effective controls
            // stay off.
            PlayerPrefs.SetInt("TutorialComplete", 0);
            var first = new CSettings();
            first.PingFps.Value = first.HandBrake.Value = first.FloatingJoystickSwitch.Value = true;
            first.SwapControlSidesSwitch.Value = first.ControlsV2EnabledSwitch.Value = true;
            first.BatterySaving.Value = BatterySavingType.FrameRateLimit;
            var next = new CSettings();
            Assert.True(next.PingFps.Value && next.HandBrake.Value && next.FloatingJoystickSwitch.Value &&
                        next.SwapControlSidesSwitch.Value && next.ControlsV2EnabledSwitch.Value);
            Assert.Equal(BatterySavingType.FrameRateLimit, next.BatterySaving.Value);
            Assert.False(next.FloatingJoystick.Value || next.SwapControls.Value || next.ControlsV2.Value);
            // Completing the tutorial turns on the controls whose switches are set.
            next.TutorialCompleted.Value = true;
            Assert.True(next.FloatingJoystick.Value && next.SwapControls.Value && next.ControlsV2.Value);
            // Turns everything back off and checks that a fresh CSettings reads the change.
            next.PingFps.Value = next.HandBrake.Value = next.FloatingJoystickSwitch.Value = false;
            next.SwapControlSidesSwitch.Value = next.ControlsV2EnabledSwitch.Value = false;
            next.BatterySaving.Value = BatterySavingType.None;
            Assert.False(new CSettings().PingFps.Value);
        }
        finally
        {
            Directory.SetCurrentDirectory(folder);
        }
    }
}
