/*
 * Tests the client network code inside the test process. A loopback TcpListener plays the game
 * server, and ReadFrame reads whole length-prefixed frames from it. Each connecting test first
 * drops any existing NetworkManager and creates a new one. It then steps frames until the expected
 * callback fires. The last test only parses server-list JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Network;
using UnityEngine;
using Xunit;

public class ProtocolTests
{
    /// <summary>
    /// The 2-byte length counts its own two bytes, so the body read is length - 2. The returned
    /// frame keeps the header, so it can be compared with a frame built whole.
    /// </summary>
    static byte[] ReadFrame(NetworkStream stream)
    {
        var head = ReadExactly(stream, 2);
        int length = head[0] | head[1] << 8;
        var frame = new byte[length];
        head.CopyTo(frame, 0);
        ReadExactly(stream, length - 2).CopyTo(frame, 2);
        return frame;
    }

    /// <summary>
    /// Read may return fewer bytes than asked for, so the loop keeps reading until count bytes have
    /// arrived. The 5000 ms read timeout makes a silent client fail the test.
    /// </summary>
    static byte[] ReadExactly(NetworkStream stream, int count)
    {
        var buffer = new byte[count];
        for (int read = 0; read < count;)
            read += stream.Read(buffer, read, count - read);
        return buffer;
    }

    [Fact]
    public void KeyPacketFromServerIsAnsweredWithTheLogin()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        InProcessOrder.DropNetworkManager();
        var manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        var parsed = new List<Packet>();
        manager.AddPacketHook(p => parsed.Add(p));
        // The desired room and room type are set before connecting because the login frame checked
        // below carries them.
        SettingsManager.desiredRoom = 7;
        SettingsManager.desiredRoomType = RoomType.Team;
        manager.ServerConnect(new ServerConfig { ip = "127.0.0.1", port = ((IPEndPoint)listener.LocalEndpoint).Port });

        using var server = listener.AcceptTcpClient();
        var stream = server.GetStream();
        stream.ReadTimeout = 5000;
        // KeyPacket: u16 length (itself included), opcode 00 00, then four ints, little-endian.
        stream.Write(new byte[] { 20, 0, 0, 0, 0x39, 0x30, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, 3, 0, 0, 0 });
        // Polls for at most 300 frames with 10 ms sleeps, stopping as soon as the packet hook has
        // seen a packet.
        for (int i = 0; i < 300 && parsed.Count == 0; i++)
        {
            Engine.Frame();
            System.Threading.Thread.Sleep(10);
        }

        var key = Assert.IsType<KeyPacket>(Assert.Single(parsed));
        Assert.Equal(12345, key.randomInt);

        // The expected login is built from its fields in order: fixed leading bytes, the token
        // length as a ushort, the token's ASCII bytes, the desired room, the room type and the
        // referer.
        var token = Encoding.ASCII.GetBytes(SettingsManager.currentAccessToken);
        var body = new MemoryStream();
        body.Write(new byte[] { 0, 1, 0x39, 0x30, 0, 0, 19, 0, 0, 0 });
        body.Write(BitConverter.GetBytes((ushort)token.Length));
        body.Write(token);
        body.Write(BitConverter.GetBytes(7));
        body.Write(BitConverter.GetBytes((int)RoomType.Team));
        body.Write(BitConverter.GetBytes(SocialWebManager.Referer));
        // The prefix counts itself too, so the frame is the body plus 2 bytes.
        var expected = new byte[body.Length + 2];
        BitConverter.GetBytes((ushort)expected.Length).CopyTo(expected, 0);
        body.ToArray().CopyTo(expected, 2);
        Assert.Equal(expected, ReadFrame(stream));
        listener.Stop();
    }

    [Fact]
    public void AConnectWithoutAServerIsReportedAsADisconnect()
    {
        InProcessOrder.DropNetworkManager();
        var manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        var disconnected = false;
        Action handler = () => disconnected = true;
        NetworkManager.DisconnectHandler += handler;
        // With no server config, the connect is expected to end in the static disconnect event
        // within 100 frames.
        manager.ServerConnect();
        for (int i = 0; i < 100 && !disconnected; i++)
            Engine.Frame();
        // The static event outlives the test, so the handler is removed before asserting.
        NetworkManager.DisconnectHandler -= handler;
        Assert.True(disconnected);
    }

    [Fact]
    public void ServersAndRoomsTakeTheClusterTheyAreListedUnder()
    {
        var config = Newtonsoft.Json.JsonConvert.DeserializeObject<ServerListConfig>(
            "{\"clusters\":{\"ru\":{\"servers\":{\"4\":{\"server_id\":4,\"protocol\":19,\"rooms\":[{\"id\":1}]}}}}}");
        // The JSON gives neither the server nor its room a cluster field. The assertions check
        // that, after PostProcess, both take the cluster key they are listed under.
        config.PostProcess();
        var server = config.clusters[ClusterType.ru].GetServer(4);
        Assert.Equal(ClusterType.ru, server.cluster);
        Assert.Equal(ClusterType.ru, server.rooms[0].cluster);
    }
}
