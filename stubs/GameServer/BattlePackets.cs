// Game-server stand-in: the battle's opcodes and the frames it sends (MoveObjects, ChangeMass, CoinsGained, SmileUsed).
using System.Collections.Generic;

namespace GameServer
{
    public static partial class Op
    {
        // Client -> server
        public const int RequestPlay = 0x0207;
        public const int RequestMove = 0x0208;
        public const int RequestAction = 0x020D;
        public const int RequestSpectate = 0x0210;

        // Server -> client
        public const int SmileUsed = 0x0104;
        public const int MoveObjects = 0x0209;
        public const int ChangeMass = 0x020B;
        public const int CoinsGained = 0x020F;
    }

    public static partial class Packets
    {
        private const int MoveChunk = 4000;

        // Position and the cell's own velocity (without split inertia, which the client runs itself).
        public static List<byte[]> MoveObjects(IReadOnlyList<BattleObject> cells)
        {
            var frames = new List<byte[]>();
            for (var start = 0; start < cells.Count; start += MoveChunk)
            {
                var count = System.Math.Min(MoveChunk, cells.Count - start);
                var w = new WireWriter(Op.MoveObjects).H(count);
                for (var i = start; i < start + count; i++)
                {
                    var c = cells[i];
                    w.D(c.Id).HF(c.X).HF(c.Y).HF(c.VX).HF(c.VY);
                }
                frames.Add(w.ToFrame());
            }
            return frames;
        }

        public static byte[] ChangeMass(IReadOnlyCollection<BattleObject> objects)
        {
            var w = new WireWriter(Op.ChangeMass).H(objects.Count);
            foreach (var o in objects)
                w.D(o.Id).D((int) o.Mass);
            return w.ToFrame();
        }

        public static byte[] CoinsGained(int balance, int gained, int blobId)
        {
            return new WireWriter(Op.CoinsGained).D(balance).D(gained).D(blobId).ToFrame();
        }

        public static byte[] SmileUsed(int smileId, int left)
        {
            return new WireWriter(Op.SmileUsed).D(smileId).D(left).ToFrame();
        }
    }
}
