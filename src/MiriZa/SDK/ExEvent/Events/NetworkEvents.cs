namespace ExEvent.NetworkEvents
{
    public class Disconnected : BaseEvent
    {
        public Network.DisconnectReason Reason;

        public static void Call(Network.DisconnectReason reason) => InternalCall(new Disconnected {Reason = reason});
    }

    /// <summary>
    /// A server list state change; Message is the text shown for progress and errors.
    /// </summary>
    public class ServerList : BaseEvent
    {
        public ServerListState State;
        public string Message;

        public static void Call(ServerListState state, string message = null) =>
            InternalCall(new ServerList {State = state, Message = message});
    }
}
