/*
 * Serializable chat payload. The constructor makes a message from the sender "System" and leaves
 * every other field at its default.
 */
using System;

[Serializable]
public class ChatMessageIn {
    public const string ACTION = "message";

    public string action;

    public string name;

    public string message;

    public int userId = -1;

    public int level = 0;

    public int secondsAgo = 0;

    public int clanId = 0;

    public string clanTag = "";

    public ChatMessageIn(string message) {
        name = "System";
        this.message = message;
    }
}
