/*
 * Outgoing packet with header bytes 2 and 13, followed by a world point, an action code and a skin
 * id.
 */
using UnityEngine;

public class RequestAction : INetOutPacket
{
    private Vector2 worldPoint;
    private BlobAction action;
    private int skinId;

    public RequestAction(Vector2 world, BlobAction act, int skinId)
    {
        worldPoint = new Vector2(world.x, world.y);
        action = act;
        this.skinId = skinId;
    }


    public void Write(NetOutputStream stream)
    {
        stream.WriteC(2);
        stream.WriteC(13);
        stream.WriteVec2(worldPoint);
        stream.WriteC((byte)action);
        // The skin id is cast to short, so values outside its range wrap.
        stream.WriteH((short)skinId);
    }


    public enum BlobAction
    {
        Split = 0,
        Shoot = 1,
        Sprint = 2
    }
}
