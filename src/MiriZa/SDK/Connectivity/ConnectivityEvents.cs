/*
 * Two events that take no arguments and are raised through InternalCall when connectivity is
 * gained or lost.
 */
using ExEvent;

namespace MiriZa.SDK.Connectivity.ConnectivityEvents
{
    public class OnConnected : BaseEvent
    {
        public static void Call() => InternalCall(new OnConnected());
    }

    public class OnDisconnected : BaseEvent
    {
        public static void Call() => InternalCall(new OnDisconnected());
    }
}
