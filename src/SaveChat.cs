/*
 * Two serializable outgoing messages, a chat report and an answer to a clan invite, each with a
 * fixed action string naming its kind.
 */
using System;
using UnityEngine;

[Serializable]
public class ChatReportOut
{
    public int userId;
    public string nick;
    public string message;
    public string action = "report";
    public ChatReportOut(int id, string nick, string message)
    {
        userId = id;
        this.nick = nick;
        this.message = message;
    }
}

[Serializable]
public class ClanInviteAnswerOut
{
    public int requesterId;
    public bool answer;
    public string name;
    public string action = "clanInviteAnswer";
    /// <summary>
    /// targetId is stored as requesterId and myName as name.
    /// </summary>
    public ClanInviteAnswerOut(int targetId, string myName, bool accepted)
    {
        requesterId = targetId;
        name = myName;
        answer = accepted;
    }
}
