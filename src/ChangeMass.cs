/*
 * Reads a count with ReadH, then that many id and mass pairs with ReadD into masses; a repeated id
 * makes Dictionary.Add throw.
 */
using System.Collections.Generic;


public class ChangeMass : Packet
{
    public Dictionary<int, int> masses = new Dictionary<int, int>();

    public override void ReadImpl()
    {
        for (int count = ReadH(), j = 0; j < count; j++)
        {
            int id = ReadD();
            int mass = ReadD();
            masses.Add(id, mass);
        }
    }
}
