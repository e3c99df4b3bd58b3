// Game-server stand-in: the command line, the listeners on 127.0.0.1 and the wait until SIGTERM or Ctrl+C.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    public static class Program
    {
        private const string Usage = "usage: GameServer [--http <port>] [--tcp <port>] [--min-bundle <code>] [--login-protocol <n>] [--servers <count>] [--chat-rooms <count>] [--board <size>] [--food <count>] [--level <n>]";

        public static int Main(string[] args)
        {
            var httpPort = 8080;
            var tcpPort = 9000;
            var minBundle = 19;
            var world = new World();
            for (var i = 0; i < args.Length; i++)
            {
                if (i + 1 >= args.Length || !int.TryParse(args[i + 1], out var value))
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                switch (args[i])
                {
                    case "--http": httpPort = value; break;
                    case "--tcp": tcpPort = value; break;
                    case "--min-bundle": minBundle = value; break;
                    case "--login-protocol": world.LoginProtocol = value; break;
                    case "--servers": world.ListedServers = value; break;
                    case "--chat-rooms": world.ListedChatRooms = value; break;
                    case "--board": Room.BoardSize = value; break;
                    case "--food": Room.FoodTarget = value; break;
                    case "--level": world.StartLevel = value; break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
                i++;
            }

            world.StartBattle();
            // One listener per server, on consecutive ports from --tcp: a session plays on the server it reached.
            var listeners = new List<(TcpListener, GameServerInfo)>();
            foreach (var server in world.Servers)
            {
                server.Port = tcpPort + listeners.Count;
                listeners.Add((new TcpListener(IPAddress.Loopback, server.Port), server));
            }
            var http = new HttpFront(world, httpPort, minBundle);
            try
            {
                foreach (var (tcp, _) in listeners)
                    tcp.Start();
                http.Start();
            }
            catch (Exception e) when (e is SocketException || e is HttpListenerException)
            {
                Console.Error.WriteLine("GameServer: cannot listen: " + e.Message);
                return 1;
            }

            var stop = new CancellationTokenSource();
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Cancel(); });
            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Cancel(); });
            foreach (var (tcp, server) in listeners)
                Task.Run(() => AcceptLoop(tcp, world, server, stop.Token));

            Console.WriteLine("GameServer: http 127.0.0.1:" + httpPort + " tcp 127.0.0.1:" + tcpPort + "-" + (tcpPort + listeners.Count - 1));
            stop.Token.WaitHandle.WaitOne();
            foreach (var (tcp, _) in listeners)
                tcp.Stop();
            http.Stop();
            Console.WriteLine("GameServer: stopped");
            return 0;
        }

        private static async Task AcceptLoop(TcpListener tcp, World world, GameServerInfo server, CancellationToken stop)
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await tcp.AcceptTcpClientAsync(stop);
                }
                catch (Exception) when (stop.IsCancellationRequested)
                {
                    return;
                }
                var session = new GameSession(client, world, server);
                new Thread(session.Run) { IsBackground = true, Name = "GameSession" }.Start();
            }
        }
    }
}
