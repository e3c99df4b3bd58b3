/*
 * Carries the network connection over a BestHTTP WebSocket opened on the server's secure address.
 * Each binary message goes into the base class's packet buffer, and each outgoing packet is sent
 * as one binary frame. Only one socket is current at a time. Every callback compares its socket
 * with _socket, so events from a replaced socket are ignored or only close it.
 */
using System;
using BestHTTP.WebSocket;
using MiriZa.SDK.Core;
using Red;

public class NetworkWebSocket : INetworkSocket
{
    private WebSocket _socket;

    public NetworkWebSocket(RContainer networkContainer) : base(networkContainer)
    {
    }

    public override void Connect(Network.ServerConfig server)
    {
        State.Value = NetState.ServerConnecting;

        // The log shows the base class's ConnectAddress and ConnectPort, not the URL that is
        // opened.
        Log.Verbose(Logger, "Starting WS connection to Login Server " + ConnectAddress + "[" + ConnectPort + "]");

        if (server?.webSocketSecure == null)
        {
            Log.Error(Logger, "Server wss address is null : " + server);
            SocketError("Ws Address is null");
        }
        else
        {
            ConnectImpl(server.webSocketSecure);
        }
    }

    /// <summary>
    /// Each call detaches and closes the current socket, then makes a new one in its place.
    /// </summary>
    private void ConnectImpl(string url)
    {
        DetachCurrentSocket(_socket);
        _socket = new WebSocket(new Uri(url));
        _socket.OnBinary += OnMessageReceived;
        _socket.OnOpen += OnOpenSocket;
        _socket.OnErrorDesc += OnErrorDesc;
        _socket.OnClosed += OnClosedSocket;
        _socket.Open();
    }

    private void DetachCurrentSocket(WebSocket webSocket)
    {
        if (webSocket == null)
            return;

        // The handlers come off before Close, so events the old socket raises while closing never
        // reach this class.
        webSocket.OnBinary -= OnMessageReceived;
        webSocket.OnOpen -= OnOpenSocket;
        webSocket.OnErrorDesc -= OnErrorDesc;
        webSocket.OnClosed -= OnClosedSocket;

        if (_socket == webSocket)
        {
            _socket = null;
        }


        webSocket.Close();
    }

    private void OnOpenSocket(WebSocket webSocket)
    {
        // A socket that opens after it was replaced is closed here and does not mark the
        // connection as up.
        if (_socket != webSocket)
        {
            DetachCurrentSocket(webSocket);
            return;
        }

        if (State.Value == NetState.ServerConnecting)
            State.Value = NetState.ServerConnected;

        DisconnectInUnityThread = false;
        CheckConnectTimeout = true;
        ConnectionOpenTime = Constants.GTIME;
    }

    private void OnClosedSocket(WebSocket webSocket, ushort code, string message)
    {
        // A close only clears the reference and does not call SocketError.
        if (_socket == webSocket)
            _socket = null;
    }

    private void OnErrorDesc(WebSocket webSocket, string errorMessage)
    {
        Log.Error(Logger, "Network Error: " + errorMessage);
        // Only an error of the current socket is a disconnect; the socket that failed is closed.
        if (_socket == webSocket)
        {
            SocketError("Disconnect from server");
            _socket = null;
        }
        webSocket.Close();
    }

    private void OnMessageReceived(WebSocket webSocket, byte[] rec)
    {
        // Any data received ends the connect-timeout check. The buffer is then parsed and the
        // complete packets are processed.
        CheckConnectTimeout = false;
        ProcessPacketBuffer(rec);
        ProcessPackets();
    }

    public override bool SendPacket(INetOutPacket packet)
    {
        if (SocketConnected())
        {
            // The packet is written twice: first into a size calculator, then into a buffer of
            // exactly that size, which is sent as one frame.
            var psc = new PacketSizeCalculator();
            packet.Write(psc);
            var stream = new ByteArrayOutputStream(psc.PacketSize);
            packet.Write(stream);
            _socket.Send(stream.GetData());
            return true;
        }

        Log.Error(Logger, "Trying send packet to closed socket!!");
        return false;
    }

    public override void Close(NetDisconnectReason reason = NetDisconnectReason.Unknown)
    {
        // With no current socket, nothing happens, and SocketError is not called.
        if (_socket == null)
            return;

        DetachCurrentSocket(_socket);

        disconnectReason = reason;
        SocketError("Disconnect from server");
    }

    public override bool SocketConnected()
    {
        return _socket != null && _socket.IsOpen;
    }
}
