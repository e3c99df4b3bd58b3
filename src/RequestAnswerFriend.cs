/// <summary>
/// Serializes a reply to a friend request as two fixed bytes followed by three ints: the request
/// id, the answer (ACCEPTED 0, DECLINED 1 or BUSY 2) and the requester id.
/// </summary>
public class RequestAnswerFriend : INetOutPacket
{
    public static int ACCEPTED = 0;
    public static int DECLINED = 1;
    public static int BUSY = 2;

    private int requestId;
    private int requesterId;
    private int answer;

    public RequestAnswerFriend(int requestId, int answer, int requesterId)
    {
        this.requestId = requestId;
        this.answer = answer;
        this.requesterId = requesterId;
    }

    public void Write(NetOutputStream stream)
    {
        stream.WriteC(4);
        stream.WriteC(3);
        stream.WriteD(requestId);
        stream.WriteD(answer);
        stream.WriteD(requesterId);
    }
}
