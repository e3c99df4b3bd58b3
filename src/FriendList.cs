/*
 * Parses the friend list packet: a count, then that many friend records read field by field in a
 * fixed order, each added to list.
 */
using System.Collections.Generic;

public class FriendList : Packet
{
	public List<FriendEntry> list = new List<FriendEntry>();

	public override void ReadImpl()
	{
		int count = ReadD();
		for (int i = 0; i < count; i++)
		{
			FriendEntry friendEntry = new FriendEntry();
			friendEntry.friendId = ReadD();
			friendEntry.tag = ReadUTF8();
			friendEntry.lastName = ReadUTF8();
			friendEntry.level = ReadH();
			// Only a byte equal to 1 marks the friend online; any other value reads as offline.
			friendEntry.online = ReadC() == 1;
			friendEntry.lastSeenOnline = ReadD();
			friendEntry.cluster = ReadASCII();
			friendEntry.serverId = ReadH();
			friendEntry.roomType = ReadC();
			friendEntry.roomId = ReadH();
			list.Add(friendEntry);
		}
	}
}
