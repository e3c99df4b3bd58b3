using UnityEngine;

namespace Battle.CellsControllers
{
    /// <summary>
    /// A battle object the board tracks by id: player cell, virus, mass or tutorial cell.
    /// </summary>
    public interface ICell
    {
        int ObjectId { get; }
        int Mass { get; }
        float Radius { get; }
        Vector2 Position { get; }

        void AddMass(int mass);
        void HideAndDestroy(bool fast = false);
        void ReturnToPool();
    }

    public enum CellState
    {
        Normal,
        Destroying,
        Pooled
    }
}
