/*
 * Groups the player cells that share one owner and answers questions about the group: its owner
 * id, its total mass, a display radius, its largest cell radius, its spread around a point and its
 * mass-weighted center. RefreshRadius is the only method that updates the cached mass, count and
 * radius values, so Mass and SumRadius reflect the last call to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BacteriaActor
{
    private readonly List<PlayerController> _cells = new List<PlayerController>();
    
    private int _myMass = 0;
    private float _sumRadius = 0.0f;
    private int _myCount = 0;
    private float _maxRadius = 0.01f;
    
    /// <summary>
    /// Returns the first cell's owner id, or -1 when the actor has no cells.
    /// </summary>
    public int GetId()
    {
        foreach (var b in _cells)
            return b.OwnerId;

        return -1;
    }

    public void AddCell(PlayerController cell)
    {
        _cells.Add(cell);
    }

    public void RemoveCell(PlayerController cell)
    {
        _cells.Remove(cell);
    }

    public void ClearCells()
    {
        _cells.Clear();
    }

    public int Count =>  _cells.Count;

    public float SumRadius => _sumRadius;

    public float MaxRadius => _maxRadius;

    public float Mass => _myMass;

    public List<PlayerController> Parts => _cells;
    
    /// <summary>
    /// Uses the larger of the x and y gaps for each part (a square measure, not Euclidean) and
    /// never returns less than 0.01.
    /// </summary>
    public float MyMaxDistance(Vector3 massCenter)
    {
        float maxDistance = 0.01f;
        foreach (var part in _cells)
        {
            float dx = Mathf.Abs(massCenter.x - part.transform.position.x);
            float dy = Mathf.Abs(massCenter.y - part.transform.position.y);
            float distance = Mathf.Max(dy, dx);
            maxDistance = Mathf.Max(maxDistance, distance);
        }
        return maxDistance;
    }
    
    /// <summary>
    /// Max radius is rebuilt on every call, but the summed radius only when mass or count changed.
    /// For example, 5 cells totalling 100 mass give sqrt(100 / π) ≈ 5.64, scaled by 1 + 0.2 · (4/9)
    /// ≈ 1.089 to about 6.14.
    /// </summary>
    public float RefreshRadius()
    {
        int sumMass = 0;
        _maxRadius = 0.01f;
        foreach (var b in _cells)
        {
            sumMass += b.Mass;
            _maxRadius = Mathf.Max(_maxRadius, b.Radius);
        }

        if (_myMass != sumMass || _myCount != _cells.Count)
        {
            _myCount = _cells.Count;
            _myMass = sumMass;
            _sumRadius = Mathf.Sqrt(sumMass / Mathf.PI);
            var countScale = 1f + Mathf.InverseLerp(1, 10, _cells.Count) * 0.2f;
            _sumRadius *= countScale;
        }

        return _sumRadius;
    }

    public Vector3 MassCenter()
    {
        // A single cell's position is returned as is, z included; the weighted average below
        // zeroes z.
        if (_cells.Count == 1) return _cells[0].transform.position;

        {
            var pos = Vector3.zero;
            float mass = 0;
            foreach (var part in _cells)
            {
                mass += part.Mass;
                pos += part.transform.position * part.Mass;
            }

            pos /= mass;

            pos.z = 0;

            return pos;
        }
    }
}
