/// <summary>
/// Outcome of a server-list refresh (ServerListManager).
/// </summary>
public enum ServerListState
{
    SUCCESS,
    ERROR,
    NO_SERVERS,
    PROGRESS,
    PROGRESS_TEMP_ERROR,
    NEED_UPDATE
}
