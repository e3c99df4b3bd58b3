using System.Collections.Generic;

namespace ExEvent.PacketsEvents
{
    public class PlayerInfo : BaseEvent
    {
        public MyPlayerInfo packet;

        public static void Call(MyPlayerInfo packet) => InternalCall(new PlayerInfo {packet = packet});
    }

    /// <summary>
    /// The player is no longer in a clan: left, dismissed or the clan was dissolved.
    /// </summary>
    public class LeaveClan : BaseEvent
    {
        public static void Call() => InternalCall(new LeaveClan());
    }

    public class ClanInfoUpdated : BaseEvent
    {
        public static void Call() => InternalCall(new ClanInfoUpdated());
    }

    /// <summary>
    /// Error is the ClanCreateResult code (1 tag busy, 2 bad tag, 3 bad name, 10 other).
    /// </summary>
    public class ClanCreateError : BaseEvent
    {
        public int Error;

        public static void Call(int error) => InternalCall(new ClanCreateError {Error = error});
    }

    public class ClansRatings : BaseEvent
    {
        public ClanRatingsType Type;
        public List<ClanRatingsPacket.ClanRatingStruct> Ratings;

        public static void Call(ClanRatingsType type, List<ClanRatingsPacket.ClanRatingStruct> ratings) =>
            InternalCall(new ClansRatings {Type = type, Ratings = ratings});
    }
}
