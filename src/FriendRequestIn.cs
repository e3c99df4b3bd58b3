/*
 * Serializable data for an incoming friend request, whose clan fields default to zero and an empty
 * tag.
 */
using System;

[Serializable]
public class FriendRequestIn
{
	public const string ACTION = "friendRequest";

	public string action;

	public int userId;

	public int clanId = 0;

	public string clanTag = "";

	public int level;

	public string name;
}
