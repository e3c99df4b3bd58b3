/*
 * Reasons a connection ended, carried by the NetworkEvents.Disconnected event.
 */
namespace Network
{
    public enum DisconnectReason
    {
        Disconnect,
        CloseCalled,
        Timeout,
        NoNetworkConnection
    }
}
