/*
 * Parses the server's room-joined notice: room id, an integer cast to RoomType, then room size.
 */
using UnityEngine;

public class RoomJoined : Packet
{
	public const int TYPE_FFA = 0;
	public const int RESULT_WRONG_VERSION= 1;
	public const int RESULT_UNKNOWN_ERROR = 2;
	
	public int id;
    public RoomType type;
	public int size;
		
	public override void ReadImpl ()
	{
		id = ReadD ();
		type = (RoomType)ReadD ();
		size = ReadD ();
	}
}
