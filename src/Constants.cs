/*
 * Holds shared constants: a build-type enum, a millisecond clock, and the table that turns an
 * incoming packet id into a fresh, empty packet object ready for ReadImpl.
 */
using System;
using UnityEngine;

public class Constants
{
    public enum BuildType
    {
        Editor,
        RC,
        R
    }
    
    /// <summary>
    /// Milliseconds since system start, from Environment.TickCount; callers use the difference of
    /// two readings, as in the ping and connect timeouts of INetworkSocket.
    /// </summary>
    public static int GTIME { get { return Environment.TickCount; } }

	/// <summary>
	/// Each call allocates a new instance, so decoded packets never share state. An id without a
	/// case returns null, which ProcessPacketBuffer logs as unknown and drops. A new inbound packet
	/// type needs a case here, and the compiler rejects a duplicate id.
	/// </summary>
	public static Packet getPacket(short packetId)
	{
		switch (packetId)
		{
            case 0:
                return new KeyPacket();

			case 512:
				return new AuthLoginResult();
                
            case 0x7101:
                return new in_Pong();
                
			case 769:
				return new MyPlayerInfo();

			case 1025:
				return new SmileUsed();

            case 1793:
                return new ShopInfo();

            case 258:
                return new RoomJoined();

            case 770:
                return new PlayerDisconnected ();

            case 1026:
                return new PlayerConnected ();

            case 1282:
                return new SpawnObjects();

            case 1538:
                return new RoomJoinEnd();

            case 2306:
                return new MoveObjects();
                
            case 2818:
                return new ChangeMass();

            case 3074:
                return new RemoveObject();
                
            case 3586:
                return new SendMessage ();

            case 3842:
                return new CoinsGained();
                
            case 515:
                return new SyncInAppResult();
                
            case 516:
                return new FriendRequest();
            
            case 1028:
                return new FriendList();
                
            case 2308:
                return new LinkAccountResult();
                
            case 2564:
                return new GameAccountInfo();
                
            case 517:
                return new ClanInfoPacket();
            
            case 1029:
                return new DismissedFromClan();
                
            case 2053:
                return new ClanCreateResult();
                
            case 518:
                return new ClanRatingsPacket();
                
		}
		return null;
	}
}
