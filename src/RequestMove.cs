/*
 * Serializes a move as bytes 2 and 8, then the target point, then only the length of normal,
 * dropping its direction.
 */
using UnityEngine;

public class RequestMove : INetOutPacket
{
	private Vector2 moveTo;
    private Vector2 normal;

	public RequestMove(Vector2 moveTo, Vector2 normal)
	{
		this.moveTo = moveTo;
        this.normal = normal;
	}

	public void Write(NetOutputStream stream)
	{
		stream.WriteC(2);
		stream.WriteC(8);
		stream.WriteVec2(moveTo);
        stream.WriteF(normal.magnitude);
	}
}
