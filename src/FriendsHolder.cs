/*
 * Static friend cache keyed by friend id. Each packet replaces the whole list, and a duplicate id
 * within one packet makes Add throw.
 */
using System.Collections.Generic;

public class FriendsHolder {
    public static Dictionary<int, FriendEntry> friends = new Dictionary<int, FriendEntry>();

    public static void RefreshWithPacket(FriendList packet) {
        friends.Clear();
        foreach (var friend in packet.list) {
            friends.Add(friend.friendId, friend);
        }
    }

    public static bool IsFriend(int id) {
        return friends.ContainsKey(id);
    }
}
