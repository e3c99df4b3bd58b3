/*
 * Pooled deformable cell that starts from zero size: after the base setup, Init sets the current
 * radius and graphics scale to zero, turns on _radiusLerp and re-sorts render order for the target
 * radius. ReturnToPool marks the cell Pooled before handing it back to its pool.
 */
using MiriZa.SDK.Pooling;
using UnityEngine;

namespace Battle.CellsControllers
{
    public class VirusController : DeformableController, IPooled<VirusController>
    {
        public override void Init(SpawnObjects.SpawnData data) {
            base.Init(data);
            _radiusCurrent = 0f;
            _radiusLerp = true;
            _cellGraphics.transform.localScale = Vector3.zero;
            ResortRenderOrder(_radius, true);
        }

        #region IPooled

        public PoolEntry<VirusController> PoolEntry { get; set; }
        
        public override void ReturnToPool() {
            _state = CellState.Pooled;
            PoolEntry.Pool.Return(this);
        }

        #endregion
    }
}
