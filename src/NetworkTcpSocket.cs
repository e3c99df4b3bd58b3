/*
 * TCP transport for the server connection. Connect sets ServerConnecting, resolves the address and
 * starts an asynchronous connect. OnConnect switches to ServerConnected and starts a receive loop:
 * each chunk is appended to a circular buffer under a lock, and whole length-prefixed frames are
 * cut out and passed to ProcessPacketBuffer. SendPacket sizes the packet first, writes it, then
 * stamps the total length into the first two bytes. Errors and Close end in SocketError, which
 * also empties the input buffer.
 */
using System;
using System.Net;
using System.Net.Sockets;
using MiriZa.SDK.Core;
using Network;
using Log = MiriZa.SDK.Core.Log;

using Red;

public class NetworkTcpSocket : INetworkSocket
{
	public NetworkTcpSocket(Red.RContainer networkContainer) : base(networkContainer)
	{
	}

	public override void Connect(ServerConfig server)
	{
		State.Value = NetState.ServerConnecting;
		// host wins over ip when both are set; with no server the address is null and the port 0,
		// so Regex.Match throws and the catch reports the error.
		ConnectAddress = server?.host ?? server?.ip;
		ConnectPort = server?.port ?? 0;
		Log.Info(Logger, "Starting TCP connection to Login Server " + ConnectAddress + "[" + ConnectPort + "]");
		ConnectImpl(ConnectAddress, ConnectPort);
	}

	private void ConnectImpl(string addressStr, int portnum)
	{
		// Bytes left over from an earlier connection are dropped so framing starts fresh.
		this._inputBuffer.Clear();
		try
		{
			// The pattern is unanchored, so any text containing a dotted quad takes the parse
			// branch; a failed TryParse leaves ipaddress null, and the next line then throws into
			// the catch.
			System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(addressStr, "\\d{1,3}\\.\\d{1,3}\\.\\d{1,3}\\.\\d{1,3}");
			IPAddress ipaddress;
			if (!match.Success)
			{
				IPHostEntry hostEntry = Dns.GetHostEntry(addressStr);
				// Only the first resolved address is tried.
				ipaddress = hostEntry.AddressList[0];
			}
			else
			{
				IPAddress.TryParse(addressStr, out ipaddress);
			}
			// An IPv6 address gets an IPv6 socket; every other address gets an IPv4 one.
			this._socket = ((ipaddress.AddressFamily != AddressFamily.InterNetworkV6) ? new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) : new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp));
			IPEndPoint endPoint = new IPEndPoint(ipaddress, portnum);
			this._socket.NoDelay = true;
			this._socket.SendTimeout = SOCKET_TIMEOUT;
			this._socket.ReceiveTimeout = SOCKET_TIMEOUT;
			// If the platform reports a smaller timeout than requested, both timeouts are set much
			// higher instead.
			if (this._socket.SendTimeout < SOCKET_TIMEOUT)
			{
				Log.Warn(Logger, string.Concat(new object[]
				{
					"Socket timeout bug, expected: ",
					SOCKET_TIMEOUT,
					" got: ",
					this._socket.SendTimeout,
					" setting to the overvalues"
				}));
				this._socket.SendTimeout = 5000000;
				this._socket.ReceiveTimeout = 5000000;
			}
			Log.Info(Logger, string.Concat(new object[]
			{
				"Connecting to ",
				endPoint,
				" send timeout: ",
				this._socket.SendTimeout,
				"ms recv timeout: ",
				this._socket.ReceiveTimeout,
				"ms"
			}));
			// The socket is passed as state, so OnConnect ends the connect on this instance even
			// if the field changes.
			this._socket.BeginConnect(endPoint, OnConnect, _socket);
		}
		catch (Exception e)
		{
			SetDisconnectState(255, e.Message);
			this.SocketError("catch in ConnectImpl: " + e.Message);
		}
	}

	private void OnConnect(IAsyncResult connectResult)
	{
		Socket socket = (Socket)connectResult.AsyncState;
		try
		{
			socket.EndConnect(connectResult);
			if (!socket.Connected)
			{
				SetDisconnectState(255, "Network Unavailable");
				Log.Info(Logger, ".client is not connected.");
				this.SocketError("!connected in OnConnect ");
			}
			else
			{
				// State is promoted only from ServerConnecting, so a state set elsewhere in the
				// meantime is kept.
				if (State.Value == NetState.ServerConnecting)
				{
					State.Value = NetState.ServerConnected;
				}
				DisconnectInUnityThread = false;
				Log.Info(Logger, "Connected, receiving");
				// CheckConnectTimeout stays true until the first data arrives in EndReceiveData.
				CheckConnectTimeout = true;
				ConnectionOpenTime = Constants.GTIME;
				this.BeginReceiveData();
			}
		}
		catch (Exception e)
		{
		    SetDisconnectState(255, e.Message);
			Log.Exception(Logger, e);
			this.SocketError("catch in OnConnect: " + e.Message + "  netstate: " + State.Value);
		}
	}

	private void BeginReceiveData()
	{
		if (this._socket != null && this._socket.Connected)
		{
			// The next receive starts only after the previous chunk is consumed, so the single
			// receive buffer is never written while it is being read.
			this._socket.BeginReceive(this._recvBuffer, 0, MAX_RCV_SIZE, SocketFlags.None, EndReceiveData, null);
		}
	}

	private void EndReceiveData(IAsyncResult receiveResult)
	{
		if (this._socket == null || !this._socket.Connected)
		{
			return;
		}
		CheckConnectTimeout = false;
		try
		{
			int bytesRead = this._socket.EndReceive(receiveResult);
			// Zero bytes means the peer closed the connection; throwing sends it to the general
			// catch, which closes with SocketError.
			if (bytesRead == 0)
			{
				throw new Exception("Server closed connection");
			}
			// One chunk can hold several frames, so frames are drained until ProcessInputBuffer
			// returns false.
			lock (_inputBuffer)
			{
				this._inputBuffer.Put(this._recvBuffer, 0, bytesRead);
				bool frameProcessed;
				do
				{
					frameProcessed = this.ProcessInputBuffer();
				}
				while (frameProcessed);
			}
            BytesReceived += bytesRead;
            this.BeginReceiveData();
		}
		catch (BufferOverflowException ex)
		{
			Log.Error(Logger, "NetworkTcpSocket::EndReceiveData : BufferOverflowException: " + ex.StackTrace);
			Close(NetDisconnectReason.SocketError);
		}
		catch (System.Threading.ThreadAbortException ex)
		{
			Log.Info(Logger, "NetworkTcpSocket::EndReceiveData : Receive thread finished " + ex.Message);
			Close(NetDisconnectReason.SocketError);
		}
		catch (Exception ex)
		{
			Log.Warn(Logger, "NetworkTcpSocket::EndReceiveData : Exception in receive thread: " + ex.Message + " " + ex.StackTrace);
			Close(NetDisconnectReason.SocketError);
		}
	}

	private void OnSend(IAsyncResult sendResult)
	{
		Socket socket = (Socket)sendResult.AsyncState;
		try
		{
			int bytesSent = socket.EndSend(sendResult);
			if (bytesSent <= 0)
			{
				this.SocketError("bytes<=0 in OnSend");
			}
		}
		catch (Exception e)
		{
			this.SocketError("catch in OnSend: " + e.Message);
		}
	}

	private bool ProcessInputBuffer()
	{
		// Each frame is a 2-byte length that counts itself, then the body. Example: length 10 with
		// 10 bytes buffered yields an 8-byte body, while 9 bytes buffered waits for the next
		// chunk.
		if (_inputBuffer.Length < 2)
		{
			return false;
		}
		int frameLength = _inputBuffer.PeekUShort();
		if (_inputBuffer.Length < frameLength)
		{
			return false;
		}
		// The two Get calls consume the length prefix that was only peeked.
		_inputBuffer.Get();
		_inputBuffer.Get();
		int bodyLength = frameLength - 2;
		_inputBuffer.Get(_messageBuffer, bodyLength);
        // The body sits at the start of _messageBuffer; the result decides whether the drain loop
        // continues.
        return ProcessPacketBuffer(_messageBuffer);
	}

	public override bool SendPacket(INetOutPacket packet)
	{
		if (!SocketConnected())
		{
			Log.Error(Logger, "NetworkTcpSocket::SendPacket : Trying send packet to closed socket!!");
			return false;
		}
		//Billing packet calculator
        var calc = new PacketSizeCalculator();
        // Writing into the calculator first gives the exact size, so the output stream is
        // allocated once.
        packet.Write(calc);
        //Packet output
        var bos = new ByteArrayOutputStream(calc.PacketSize);
        packet.Write(bos);

	    byte[] data = bos.GetData();
	    // The short at offset 2 is read only for the error message; the first two bytes are then
	    // overwritten with data.Length as a short, the same prefix the receive side reads.
	    short packetType = BitConverter.ToInt16(data, 2);
	    BitConverter.GetBytes((short) data.Length).CopyTo(data, 0);
        try
		{
            _socket.BeginSend(data, 0, data.Length, SocketFlags.None, OnSend, _socket);
		}
		catch (SocketException ex)
		{
			this.SocketError("catch in SendPacket: " + ex.Message + " packetID:" + packetType);
		}
		// Errors found by EndSend are reported in OnSend, not through this return value.
		return true;
	}

	public override void Close(NetDisconnectReason reason)
	{
		// A second Close does nothing because the field is nulled after the first.
		if (this._socket == null)
		{
			return;
		}
		if (this._socket.Connected)
		{
			Log.Info(Logger, "NetworkTcpSocket::Close() : Calling socket disconnect");
			this._socket.Disconnect(false);
		}
		this._socket.Close();
		this._socket = null;
		// The reason is stored before SocketError runs, so the disconnect handling can read it.
		disconnectReason = reason;
		this.SocketError("Disconnect from server");
	}

	public override bool SocketConnected()
	{
		return this._socket != null && this._socket.Connected;
	}

	protected override void SocketError(string debugString)
	{
		base.SocketError(debugString);
		// Clearing after the base call drops any partial frame.
		this._inputBuffer.Clear();
	}

	private const int SOCKET_TIMEOUT = 5000;

	private const int RECV_BUFFERS_COUNT = 5;

    private const int MAX_RCV_SIZE = 65535;

	private Socket _socket;

	// buffer for read single chunk
    private readonly byte[] _messageBuffer = new byte[65535];

	// packets buffer
    private readonly byte[] _recvBuffer = new byte[MAX_RCV_SIZE];

	/// <summary>
	/// Holds up to 8 × 65536 = 524288 bytes of unframed data between receives.
	/// </summary>
	private readonly NetCollections.CircularBuffer _inputBuffer = new NetCollections.CircularBuffer(8 * 65536);
}
