/*
 * Outgoing reply to a friend request, carrying the requester id, own name and the accept flag.
 */
using Newtonsoft.Json;

[System.Serializable]
public class FriendAnswerOut
{
	
	public FriendAnswerOut(int id, string myName, bool accepted)
	{
		requesterId = id;
		name = myName;
		answer = accepted;
	}

	public int		requesterId;
	public string	name;
	public bool		answer;

	public string	action = "friendAnswer"; // field need for server parse
}
