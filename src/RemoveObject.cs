/// <summary>
/// Reads a count with ReadH, then that many object ids with ReadD into ObjIds.
/// </summary>
public class RemoveObject : Packet
{
    public int[] ObjIds;

    public override void ReadImpl()
    {
        var len = ReadH();
        ObjIds = new int[len];
        for (var i = 0; i < len; i++)
        {
            ObjIds[i] = ReadD();
        }
    }
}
