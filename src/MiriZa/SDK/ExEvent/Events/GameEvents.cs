namespace ExEvent.GameEvents
{
    /// <summary>
    /// Raised by GameBoard when it starts joining a room.
    /// </summary>
    public class RoomJoinStart : BaseEvent
    {
        public static void Call() => InternalCall(new RoomJoinStart());
    }

    public class RoomJoinEnd : BaseEvent
    {
        public int Online;

        public static void Call(int online) => InternalCall(new RoomJoinEnd {Online = online});
    }

    /// <summary>
    /// The own player lost all cells; Online is the room's player count.
    /// </summary>
    public class Loose : BaseEvent
    {
        public int Online;

        public static void Call(int online) => InternalCall(new Loose {Online = online});
    }

    public class OnlineChanged : BaseEvent
    {
        public int Online;

        public static void Call(int online) => InternalCall(new OnlineChanged {Online = online});
    }

    public class StartPlaying : BaseEvent
    {
        public static void Call() => InternalCall(new StartPlaying());
    }
}
