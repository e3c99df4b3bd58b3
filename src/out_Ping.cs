/*
 * Writes a ping as 1 through WriteC followed by 112 through WriteH.
 */
using UnityEngine;

internal class out_Ping : INetOutPacket
{
    public void Write(NetOutputStream stream)
    {
        stream.WriteC(1);
        stream.WriteH(112);
    }
}
