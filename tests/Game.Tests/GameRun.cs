using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Runs the programs as a player does: the game-server stand-in on free local ports, and players
/// from their own folders, each fed a command script on standard input.
/// </summary>
public sealed class GameRun : IDisposable
{
    public readonly int HttpPort = FreePort();
    public readonly int TcpPort = FreePort(true);
    private readonly string _serverArgs;
    private Process _server;
    private readonly List<Process> _players = new List<Process>();
    private readonly string _root = Path.Combine(Path.GetTempPath(), "gamerun-" + Guid.NewGuid().ToString("N"));

    public GameRun(string serverArgs = "")
    {
        Directory.CreateDirectory(_root);
        _serverArgs = serverArgs;
        StartServer();
    }

    /// <summary>Starts the server stand-in (again) on the same ports and waits until it listens.</summary>
    public void StartServer()
    {
        _server = Start("GameServer.dll", $"--http {HttpPort} --tcp {TcpPort} {_serverArgs}", _root, null);
        while (!(_server.StandardOutput.ReadLine() ?? throw new Exception("game server ended")).StartsWith("GameServer: http"))
        {
        }
        // Keep reading so the server never blocks on a full pipe.
        _ = _server.StandardOutput.ReadToEndAsync();
    }

    public string ServerListUrl => $"http://127.0.0.1:{HttpPort}/serverlist.php";

    /// <summary>Starts a player in its own folder (kept across runs of the same name); returns its process.</summary>
    public Process StartPlayer(string folder, string script, Dictionary<string, string> env = null)
    {
        var dir = Path.Combine(_root, folder);
        Directory.CreateDirectory(dir);
        var vars = new Dictionary<string, string>
        {
            ["SERVER_LIST_URL"] = ServerListUrl,
            ["CONNECTIVITY_PING_IP"] = "127.0.0.1"
        };
        if (env != null)
            foreach (var pair in env)
                vars[pair.Key] = pair.Value;
        var player = Start("Player.dll", "", dir, vars);
        player.StandardInput.Write(script.Replace("\r", ""));
        player.StandardInput.Close();
        _players.Add(player);
        return player;
    }

    /// <summary>Runs a player to the end of its script and returns what it printed.</summary>
    public string Play(string folder, string script, Dictionary<string, string> env = null)
    {
        return Output(StartPlayer(folder, script, env));
    }

    public static string Output(Process player)
    {
        var text = player.StandardOutput.ReadToEndAsync();
        if (!player.WaitForExit(120000))
            player.Kill(true);
        return text.Result;
    }

    /// <summary>Writes PlayerPrefs for a player folder before it starts (e.g. TutorialComplete).</summary>
    public void Prefs(string folder, string json)
    {
        Directory.CreateDirectory(Path.Combine(_root, folder));
        File.WriteAllText(Path.Combine(_root, folder, "PlayerPrefs.json"), json);
    }

    public void StopServer()
    {
        if (!_server.HasExited)
            _server.Kill(true);
        _server.WaitForExit();
    }

    private static Process Start(string dll, string args, string dir, Dictionary<string, string> env)
    {
        var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, dll)}\" {args}")
        {
            WorkingDirectory = dir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false
        };
        if (env != null)
            foreach (var pair in env)
                info.Environment[pair.Key] = pair.Value;
        return Process.Start(info);
    }

    // A free port; with next, one whose next port is free too (the stand-in's second server listens there).
    internal static int FreePort(bool next = false)
    {
        while (true)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                if (next)
                {
                    var second = new TcpListener(IPAddress.Loopback, port + 1);
                    second.Start();
                    second.Stop();
                }
                return port;
            }
            catch (SocketException)
            {
            }
            finally
            {
                listener.Stop();
            }
        }
    }

    public void Dispose()
    {
        foreach (var player in _players)
            if (!player.HasExited)
                player.Kill(true);
        StopServer();
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }
}
