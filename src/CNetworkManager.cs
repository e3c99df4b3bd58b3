using Network;
using Network.Models;
using Red;
using System;
using UniRx;

/// <summary>
/// Only connection and some session-related processing should be shared, all other things should be placed in contracts
/// </summary>
public class CNetworkManager : RContract<CNetworkManager>
{

    [Output("Disconnected event with reason")]
    public IObservable<DisconnectReason> OnDisconnected;

    [Output]
    [Internal]
    public readonly ReactiveProperty<NetState> State = new ReactiveProperty<NetState>(NetState.None);

    [Output]
    public readonly ReactiveCommand UpdateRequired = new ReactiveCommand();

    /// <summary>
    /// Sub-contracts register with App.Network so each one handles its own packets.
    /// </summary>
    protected override void Initialize()
    {
        App.Network.Register(GetSub<CAccountInfo>());
        App.Network.Register(GetSub<CShopInfo>());
        App.Network.Register(GetSub<CRoom>());
    }

    /// <summary>
    /// NetworkManager calls this from Awake, before anything subscribes to OnDisconnected.
    /// </summary>
    public void Setup(ReactiveCommand<DisconnectReason> disconnectedCommand)
    {
        OnDisconnected = disconnectedCommand;
    }
}
