/*
 * Base for a packet connection: subclasses open, send and close the transport and feed each
 * received message to ProcessPacketBuffer, which decodes it and queues it under a lock. Update and
 * LateUpdate drain that queue, run each packet's Process and post-process hook, and send a ping at
 * most every three seconds once login succeeds. A socket error only sets a flag and clears the
 * queue; the next LateUpdate marks the state Disconnected and raises OnNetworkDisconnected. State
 * changes are mirrored into CNetworkManager until Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UniRx;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using MiriZa.SDK.Core;
using Red;

public abstract class INetworkSocket : System.IDisposable
{
    protected const string Logger = "Network";
    const int PING_INTERVAL = 3000;
    
    public Action<Packet> OnPostProcessPacket;
    
    protected string ConnectAddress;
    protected int ConnectPort;
    protected NetDisconnectReason disconnectReason;
    public NetDisconnectReason DisconnectReason => disconnectReason;

    protected int ConnectionOpenTime;
    
    /// <summary>
    /// Starts as a no-op, so invoking it needs no subscribers; the second argument is the state
    /// held just before the disconnect.
    /// </summary>
    public Action<INetworkSocket, NetState> OnNetworkDisconnected = (x, y) => { };
    protected readonly ReactiveProperty<NetState> State = new ReactiveProperty<NetState>(NetState.None);

    public int CurrentPing = 0;
    
    //for in game debug
    public long BytesReceived = 0;

    protected int PingTime = Constants.GTIME;

    protected bool CheckConnectTimeout = false;
    
    protected bool DisconnectInUnityThread = false;
    protected int OnDisconnectCallbackResult;
    protected string OnDisconnectCallbackMessage = "defaultError";
    
    public abstract bool SocketConnected();
    public abstract void Connect(Network.ServerConfig server);
    public abstract bool SendPacket(INetOutPacket packet);
    public abstract void Close(NetDisconnectReason reason);
    private readonly Queue<Packet> _inboundPackets = new Queue<Packet>();
    
    protected readonly CompositeDisposable _dispose = new CompositeDisposable();
    
    public INetworkSocket(RContainer networkContainer)
    {
        var manager = networkContainer.Resolve<CNetworkManager>();
        // ReactiveProperty pushes its current value on subscribe, so the manager sees None at
        // once; the subscription is held in _dispose and ends in Dispose.
        State.Subscribe(s => manager.State.Value = s).AddTo(_dispose);
    }
    
    public void Update()
    {
        CheckConnectionStageTimeout();
        
        ProcessPackets();
    }

    public void LateUpdate()
    {
        if (DisconnectInUnityThread)
            OnDisconnectInUnityThread();

        ProcessPackets();
    }

    protected virtual void SocketError(string debugString)
    {
        Log.Info(Logger, "NetworkSocket::SocketError() disconnect reason: " + debugString);
        // Only a flag is set here, and the disconnect event is raised from LateUpdate; queued
        // packets are discarded so none are processed after the error.
        DisconnectInUnityThread = true;
        lock (_inboundPackets)
        {
            _inboundPackets.Clear();
        }
    }
    
    private void CheckConnectionStageTimeout()
    {
        if (!CheckConnectTimeout)
            return;
        
        // Closes if the connection stays open longer than PING_INTERVAL after ConnectionOpenTime:
        // opened at 5000, a check at 8001 gives 3001 > 3000. Clearing the flag first stops repeat
        // closes.
        if (SocketConnected() && Constants.GTIME - ConnectionOpenTime > PING_INTERVAL)
        {
            Log.Error(Logger, $"Disconnected by receive timeout {PING_INTERVAL}ms");
            CheckConnectTimeout = false;
            Close(NetDisconnectReason.Timeout);
        }
    }

    private void AddInPacket(Packet pkt)
    {
        lock (_inboundPackets)
        {
            _inboundPackets.Enqueue(pkt);
        }
    }
    
    protected bool ProcessPacketBuffer(byte[] buffer)
    {
        // The first two bytes are the packet id, in the machine's byte order; the body is read
        // from offset 2.
        var opcd = BitConverter.ToInt16(buffer, 0);
        var packet = Constants.getPacket(opcd);
        if (packet == null)
        {
            Log.Warn(Logger, "Unknown packet " + opcd.ToString("X"));
            return false;
        }

        try
        {
            packet.setData(buffer, 2);
            packet.ReadImpl();
            packet.setData(null, 0);
            AddInPacket(packet);
            return true;
        }
        catch (Exception e)
        {
            Log.Error(Logger, "Error " + e.Message + " while reading packet " + opcd.ToString("X"));
            Log.Exception(Logger, e);
            return false;
        }
    }

    protected void ProcessPackets()
    {
        if (!SocketConnected())
            return;
      
        // Handlers run while the lock is held, so an enqueue from ProcessPacketBuffer waits until
        // the whole batch is done.
        lock (_inboundPackets)
        {
            while (_inboundPackets.Count > 0)
            {
                var packet = _inboundPackets.Dequeue();
                if (packet != null)
                {
                    PreProcessPacket(packet);
                    packet.Process();
                    OnPostProcessPacket?.Invoke(packet);
                }
            }

            // Pings go out only after login is accepted; PingTime marks the send, and Pong later
            // measures the round trip from it.
            if (Constants.GTIME - PingTime > PING_INTERVAL && State.Value == NetState.ServerAuthed)
            {
                PingTime = Constants.GTIME;
                SendPacket(new out_Ping());
            }
        }
    }

    protected void SetDisconnectState(int result, string message)
    {
        OnDisconnectCallbackResult = result;
        OnDisconnectCallbackMessage = message;
    }
    
    private void PreProcessPacket(Packet pack)
    {
        // Only an AuthLoginResult with RESULT_OK moves the state to ServerAuthed, which enables
        // pings; every other packet passes through unchanged.
        if (!(pack is AuthLoginResult)) 
            return;
        
        if ((pack as AuthLoginResult).result == AuthLoginResult.RESULT_OK)
        {
            State.Value = NetState.ServerAuthed;
        }
    }

    private void OnDisconnectInUnityThread()
    {
        DisconnectInUnityThread = false;

        // The prior state is captured before it is overwritten, so listeners learn whether the
        // drop came before or after login.
        var state = State.Value;
        State.Value = NetState.Disconnected;
        
        Log.Info(Logger, $"NetworkSocket::OnDisconnectInUnityThread netState: {State.Value} pckts: {_inboundPackets.Count}");
        OnNetworkDisconnected?.Invoke(this, state);
    }

    public void Pong()
    {
        // A ping sent at tick 10000 and a pong handled at 10045 gives 45 ms, including the wait
        // until the queue is drained.
        CurrentPing = Constants.GTIME - PingTime;
    }

    public void Dispose()
    {
        _dispose.Dispose();
    }
}
