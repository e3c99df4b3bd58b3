/*
 * An outgoing packet that carries a clan id and a yes/no answer. Write emits two fixed header
 * bytes, then the id, then the answer as 1 or 0.
 */
using UnityEngine;

public class RequestClanInviteAnswer : INetOutPacket {
    private int clanId;
    private bool answer;

    public RequestClanInviteAnswer(int clanId, bool answer) {
        this.clanId = clanId;
        this.answer = answer;
    }

    public void Write(NetOutputStream stream) {
        stream.WriteC(5);
        stream.WriteC(10);
        stream.WriteD(clanId);
        stream.WriteC((byte)(answer ? 1 : 0));
    }
}
