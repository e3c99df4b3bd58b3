/*
 * Decodes a batch of movement updates into ObjectsList. It reads a short count, then for each
 * object an int id, x and y from ReadHFloat, and a velocity from ReadVec2Half.
 */
using System.Collections.Generic;
using MiriZa.SDK.Core;
using UnityEngine;

public class MoveObjects : Packet
{
    public class MovementData
    {
        public int Id;
        public Vector2 ServerPosition;
        public Vector2 Velocity;
    }

    public readonly List<MovementData> ObjectsList = new List<MovementData>();

    public override void ReadImpl()
    {
        // A count of zero or below adds no entries.
        short count = ReadH();

        for (int i = 0; i < count; i++)
        {
            int id = ReadD();
            var x = ReadHFloat();
            var y = ReadHFloat();
            Vector2 velocity = ReadVec2Half();

            ObjectsList.Add(new MovementData {Id = id, ServerPosition = new Vector2(x, y), Velocity = velocity});
        }
    }
}
