/*
 * Serializable clan-invite request holding a fixed action string, the target id and the sender's
 * name.
 */
using System;


[Serializable]
public class ClanInviteOut
{
    public string action = "requestClanInvite";
    public int targetId;
    public string name;

    public ClanInviteOut(int id, string myName)
    {
        targetId = id;
        name = myName;
    }
}
