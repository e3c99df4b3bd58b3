// Game-server stand-in: the command line, the listeners on 127.0.0.1 and the wait until SIGTERM or Ctrl+C.
using System;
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
            var tcp = new TcpListener(IPAddress.Loopback, tcpPort);
            var http = new HttpFront(world, httpPort, tcpPort, minBundle);
            try
            {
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
            Task.Run(() => AcceptLoop(tcp, world, stop.Token));

            Console.WriteLine("GameServer: http 127.0.0.1:" + httpPort + " tcp 127.0.0.1:" + tcpPort);
            stop.Token.WaitHandle.WaitOne();
            tcp.Stop();
            http.Stop();
            Console.WriteLine("GameServer: stopped");
            return 0;
        }

        private static async Task AcceptLoop(TcpListener tcp, World world, CancellationToken stop)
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
                var session = new GameSession(client, world);
                new Thread(session.Run) { IsBackground = true, Name = "GameSession" }.Start();
            }
        }
    }
}
