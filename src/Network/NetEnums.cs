/// <summary>
/// Order matters: every state after ServerConnecting counts as connected (NetworkManager).
/// </summary>
public enum NetState
{
    None,
    Disconnected,
    ServerConnecting,
    ServerConnected,
    ServerAuthed
}

public enum NetDisconnectReason
{
    Unknown,
    SocketError,
    CloseCalled,
    Timeout
}

/// <summary>
/// Wire int/byte and the server list's "type".
/// </summary>
public enum RoomType
{
    FFA = 0,
    None = 1,
    Team = 2,
    Tutorial = 3
}

/// <summary>
/// Names are the server list's keys, the wire cluster strings and the chat room names.
/// </summary>
public enum ClusterType
{
    none = 0,
    eu = 1,
    en = 2,
    ru = 3
}

/// <summary>
/// Type byte of SpawnObjects.
/// </summary>
public enum BattleObjectType
{
    Food = 0,
    Blob = 1,
    Virus = 2,
    Mass = 3
}
