/*
 * Singleton MonoBehaviour that survives scene loads and owns the one live server socket. Awake
 * creates the CNetworkManager contract, gives it the disconnect command and registers it.
 * ServerConnect closes any old socket, builds a WebSocket or TCP socket depending on the platform
 * and subscribes to its disconnect and post-packet events; Update and LateUpdate pump that socket
 * each frame. After each packet, hooks for all packets run and then hooks for that packet type. On
 * disconnect the socket's reason is mapped to a DisconnectReason, published through the command
 * and an event, and the socket is disposed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Assets.Scripts.Network;
using MiriZa.SDK.Core;
using UI.Windows;

using Network;
using Red;
using UniRx;

[AddComponentMenu("Scripts/Managers/NetworkManager")]
public class NetworkManager : MonoBehaviour
{
	public static NetworkManager Instance { get; private set; }

	public static bool IsSocketConnected
	{
		get
		{
		    var state = Instance._contract.State.Value;
		    // NetState is compared by numeric order: any state declared after ServerConnecting
		    // counts as connected.
		    return (int) state > (int) NetState.ServerConnecting;
		}
	}

	public static bool ConnectedAndAuthed()
	{
	    var state = Instance._contract.State.Value;
		// Requires a socket object, a connected underlying socket and the ServerAuthed state all
		// at once.
		return Instance._socket != null && Instance._socket.SocketConnected() && state == NetState.ServerAuthed;
	}

	public void Awake()
	{
		// Instance is set here, so the static helpers below only work after Awake has run.
		UnityEngine.Object.DontDestroyOnLoad(this);
		NetworkManager.Instance = this;
		_contract = this.GetOrCreate<CNetworkManager>();
		// Setup hands the contract the same command that NetworkDisconnected executes, so
		// OnDisconnected emits those reasons.
		_contract.Setup(_disconnectedCommand);
		_container.Register(_contract);
		App.Network.Register(_contract);
	}

	private void Update()
	{
		this._socket?.Update();
	}

	private void LateUpdate()
	{
		this._socket?.LateUpdate();
	}

	public static bool SocketActive()
	{
	    var state = Instance._contract.State.Value;
		return Instance._socket != null && (int) state > (int) NetState.ServerConnecting;
	}

	public bool SendPacket(INetOutPacket packet)
	{
		// Returns false when there is no socket or it is not connected; otherwise it returns the
		// socket's own send result.
		return this._socket != null && this._socket.SocketConnected() && this._socket.SendPacket(packet);
	}

	public void AddPacketHook(Type t, NetworkManager.PacketHookHandler handler)
	{
		// The first handler for a type is stored directly; later ones are combined into the same
		// multicast delegate.
		if (!this._packetHook.ContainsKey(t))
		{
			this._packetHook[t] = handler;
		}
		else
		{
			this._packetHook[t] += handler;
		}
	}

	public void RemovePacketHook(Type t, NetworkManager.PacketHookHandler handler)
	{
		// The dictionary indexer throws KeyNotFoundException if no hook was ever added for this
		// type.
		this._packetHook[t] -= handler;
	}

	public void AddPacketHook(NetworkManager.PacketHookHandler handler)
	{
		this._packetHookAll.Add(handler);
	}

	public void RemovePacketHook(NetworkManager.PacketHookHandler handler)
	{
		this._packetHookAll.Remove(handler);
	}

	private void ProcessPacketHooks(Packet toProcess)
	{
		// Hooks for all packets run first, in the order they were added, then the combined handler
		// for the packet's exact runtime type.
		if (this._packetHookAll.Count > 0)
		{
			foreach (NetworkManager.PacketHookHandler packetHookHandler in this._packetHookAll)
			{
				packetHookHandler(toProcess);
			}
		}
		if (!this._packetHook.ContainsKey(toProcess.GetType()))
		{
			return;
		}
		NetworkManager.PacketHookHandler typeHandler = this._packetHook[toProcess.GetType()];
		// A type's delegate becomes null once every handler has been removed with -=, because the
		// key stays in the dictionary.
		if (typeHandler == null)
		{
			return;
		}
		typeHandler(toProcess);
	}

	public void ServerConnect(ServerConfig server = null)
	{
		// An existing socket is closed before the field is replaced by the new one.
		if (this._socket != null)
		{
			Log.Verbose(Logger, "NM::ServerConnect " + _socket.ToString());
			this._socket.Close(NetDisconnectReason.CloseCalled);
		}
		if (ApplicationUtil.platform == RuntimePlatform.WebGLPlayer)
		{
			this._socket = new NetworkWebSocket(_container);
		}
		else
		{
			this._socket = new NetworkTcpSocket(_container);
		}
		this._socket.OnNetworkDisconnected += NetworkDisconnected;
		this._socket.OnPostProcessPacket += ProcessPacketHooks;
		this._socket.Connect(server);
	}

	private void NetworkDisconnected(INetworkSocket currentSocket, NetState socketState)
	{
		Log.Verbose(Logger, "NM::NetworkDisconnected " + currentSocket.ToString());
		// Unsubscribing means later events from this socket no longer call back into the manager.
		currentSocket.OnNetworkDisconnected -= NetworkDisconnected;
		currentSocket.OnPostProcessPacket -= ProcessPacketHooks;
		UI.Windows.LeaderboardWindow.LeaderboardPanel.Clear();
		// A drop while still ServerConnecting means the connection was never made and is reported
		// as NoNetworkConnection; otherwise the socket's reason is mapped, with SocketError and
		// unlisted reasons both becoming Disconnect.
		if (socketState != NetState.ServerConnecting)
		{
			switch (currentSocket.DisconnectReason)
			{
				case NetDisconnectReason.SocketError:
					this._disconnectedCommand.Execute(DisconnectReason.Disconnect);
					ExEvent.NetworkEvents.Disconnected.Call(DisconnectReason.Disconnect);
					break;
				case NetDisconnectReason.CloseCalled:
					this._disconnectedCommand.Execute(DisconnectReason.CloseCalled);
					ExEvent.NetworkEvents.Disconnected.Call(DisconnectReason.CloseCalled);
					break;
				case NetDisconnectReason.Timeout:
					this._disconnectedCommand.Execute(DisconnectReason.Timeout);
					ExEvent.NetworkEvents.Disconnected.Call(DisconnectReason.Timeout);
					break;
				default:
				{
					this._disconnectedCommand.Execute(DisconnectReason.Disconnect);
					ExEvent.NetworkEvents.Disconnected.Call(DisconnectReason.Disconnect);
					break;
				}
			}
		}
		else
		{
			this._disconnectedCommand.Execute(DisconnectReason.NoNetworkConnection);
			ExEvent.NetworkEvents.Disconnected.Call(DisconnectReason.NoNetworkConnection);
		}
		// Disposes the socket that closed; a newer socket from a reconnect stays live.
		currentSocket.Dispose();
		if (currentSocket == this._socket)
		{
			this._socket = null;
		}
		// DisconnectHandler starts as an empty delegate, so this call is skipped only if a caller
		// assigned null.
		DisconnectHandler?.Invoke();
	}

	public static void Disconnect()
	{
		// Does nothing when there is no socket.
		if (NetworkManager.Instance._socket == null)
		{
			return;
		}
		MiriZa.SDK.Core.Log.Verbose(Logger, "NM::Disconnect " + Instance._socket.ToString());
		Instance._socket.Close(NetDisconnectReason.CloseCalled);
	}

	private void OnDestroy()
	{
		Log.Verbose(Logger, "NetworkManager::OnDestroy");
		this._socket?.Close(NetDisconnectReason.Unknown);
	}

	public void Pong()
	{
		this._socket?.Pong();
	}

	public static int GetPing()
	{
		// Reports 0 when there is no socket.
		return Instance._socket?.CurrentPing ?? 0;
	}

	public static long GetBytesReceived()
	{
		return Instance._socket?.BytesReceived ?? 0L;
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			// The pause start is taken from real time, which keeps advancing while the app is
			// paused.
			this._pauseTime = Time.realtimeSinceStartup;
			return;
		}
		float pausedSeconds = Time.realtimeSinceStartup - this._pauseTime;
		// Example: paused at 100 s and resumed at 190 s gives 90 s, which is over 80, so the
		// connection is dropped; a 60 s pause keeps it.
		if (pausedSeconds > 80f)
		{
			NetworkManager.Disconnect();
		}
	}

	protected const string Logger = "Network";

	/// <summary>
	/// One multicast delegate per packet type.
	/// </summary>
	private readonly IDictionary<Type, NetworkManager.PacketHookHandler> _packetHook = new Dictionary<Type, NetworkManager.PacketHookHandler>();

	private readonly IList<NetworkManager.PacketHookHandler> _packetHookAll = new List<NetworkManager.PacketHookHandler>();

	private INetworkSocket _socket;

	private float _pauseTime;

	public static Action DisconnectHandler = delegate
	{
	};

	private Red.RContainer _container = new Red.RContainer();

	private CNetworkManager _contract;

    /// <summary>
    /// Executed with the mapped reason on every disconnect; the contract exposes it as
    /// OnDisconnected.
    /// </summary>
    readonly ReactiveCommand<DisconnectReason> _disconnectedCommand = new ReactiveCommand<DisconnectReason>(); 

	public delegate void PacketHookHandler(Packet pack);
}
