/*
 * Dents a cell's circular mesh where it overlaps other deformable cells or box-shaped borders.
 * Trigger callbacks record overlapping circle colliders as neighbours and box colliders as
 * borders, both keyed by collider instance id. On each Tick, at a randomised interval and only
 * while visible, the rim vertices are advanced and pushed back into the mesh, with offsets taken
 * from those overlaps. FixedTick keeps the trigger collider's radius near the cell's radius. When
 * battery saving turns deformation off, the collider is disabled and no vertex data exists, so
 * both paths return early.
 */
using System.Collections.Generic;
using Battle.Skins;
using UnityEngine;

namespace Battle.CellsControllers
{
    public abstract class DeformableController : RigidBodyMovementCell
    {
        private enum BorderSide {Left, Right, Top, Bottom}
        
        [SerializeField] protected CircleCollider2D _collider;

        /// <summary>
        /// Full copy of the mesh vertices, indexed like the mesh, written back in one SetVertices
        /// call.
        /// </summary>
        private readonly List<Vector3> _vertsCurrent = new List<Vector3>();
        /// <summary>
        /// Scratch list of keys to drop, since a dictionary cannot be changed while it is being
        /// enumerated.
        /// </summary>
        private readonly List<int> _toRemoveFromCollideWith = new List<int>();
        private readonly Dictionary<int, BorderInfo> _collideBorder = new Dictionary<int, BorderInfo>(2);
        private readonly Dictionary<int, DeformableController> _collideWith = new Dictionary<int, DeformableController>(8);

        private MeshFilter _meshFilter;

        /// <summary>
        /// Rim vertices only, linked through Prev and Next into a ring.
        /// </summary>
        private VertMoveInfo[] _vertsMoveInfo;
        
        private float _nextDeformationDelay;


        public override void Init(SpawnObjects.SpawnData data) {
            base.Init(data);
            // A random first delay staggers cells so they do not all deform on the same frame.
            _nextDeformationDelay = UnityEngine.Random.Range(0f, 1f);
            if (_collider != null) {
                _collider.radius = _radius;
                var deformationEnabled = BatterySavingHelper.IsDeformationEnabled(SettingsManager.Reactive.BatterySaving.Value);
                _collider.enabled = deformationEnabled;
                // Clearing the vertex data makes HandleDeformation return false, so the mesh is
                // never uploaded.
                if (!deformationEnabled) {
                    _vertsCurrent.Clear();
                    _vertsMoveInfo = null;
                }
            }
        }

        protected override void Awake() {
            base.Awake();
            _meshFilter = _cellGraphics.GetComponent<MeshFilter>();
            var deformationEnabled = BatterySavingHelper.IsDeformationEnabled(SettingsManager.Reactive.BatterySaving.Value);
            if (!deformationEnabled) return;
            _vertsCurrent.AddRange(_meshFilter.mesh.vertices);
            VertMoveInfo prevInfo = null;
            // The array holds every vertex but one, so the mesh is expected to have exactly one
            // vertex within 0.05 of the origin in x and y, which is skipped as the centre.
            _vertsMoveInfo = new VertMoveInfo[_meshFilter.mesh.vertices.Length - 1];
            int cnt = 0;
            for (int i = 0; i < _meshFilter.mesh.vertices.Length; i++) {
                Vector3 vert = _meshFilter.mesh.vertices[i];
                //skip center vertex
                if (Mathf.Abs(vert.x) < 0.05f && Mathf.Abs(vert.y) < 0.05f)
                    continue;
                VertMoveInfo info = new VertMoveInfo(i, vert, 0f);
                _vertsMoveInfo[cnt++] = info;
                if (prevInfo != null) {
                    prevInfo.Next = info;
                    info.Prev = prevInfo;
                }
                prevInfo = info;
            }
            // Closes the list into a ring: with vertices 0 to 4 and 0 as the centre, the ring is
            // 1, 2, 3, 4 and back to 1, so the first entry's Prev is the last.
            _vertsMoveInfo[0].Prev = prevInfo;
            prevInfo.Next = _vertsMoveInfo[0];
        }

        public override void Tick(float dt) {
            base.Tick(dt);
            SyncDeformation(dt);
        }

        public override void FixedTick(float dt) {
            base.FixedTick(dt);
            ColliderUpdateTask();
        }

        public void RemoveNeighbour(DeformableController neighbour) {
            // Neighbours are keyed by their collider's id, as OnTriggerEnter2D adds them.
            if (neighbour._collider != null) _collideWith.Remove(neighbour._collider.GetInstanceID());
        }

        private void SyncDeformation(float dt) {
            if(_collider == null || !_collider.enabled)
                return;
            // The timer is reset before the visibility check, so cells off screen also wait a full
            // 0.052 to 0.078 s before trying again.
            _nextDeformationDelay -= dt;
            if (_nextDeformationDelay > 0f)
                return;
            _nextDeformationDelay = UnityEngine.Random.Range(0.052f, 0.078f);
            if(!CameraWorldRaycaster.IsDeformationVisible(this) || !_cellGraphics.isVisible)
                return;
            // Stale neighbours are pruned first because HandleDeformation reads their Position and
            // Radius.
            CleanCollidersList();
            if (HandleDeformation(Config.DEFORMATION_CALCULATION_DELAY))
                _meshFilter.mesh.SetVertices(_vertsCurrent);
        }

        private void ColliderUpdateTask() {
            if(_collider == null || !_collider.enabled)
                return;
            // Random.Range with ints excludes its upper bound, so the check passes only when the
            // frame number is divisible by 2 or 3, picked anew each call.
            if(Time.frameCount % UnityEngine.Random.Range(2, 4) != 0)
                return;
            // Relative gap between the wanted and current radius; with a collider radius of 1, a
            // _radius of 1.04 gives 0.04 and is ignored, while 1.06 gives 0.06 and resizes.
            float diff = Mathf.Abs(1f - _radius / _collider.radius);
            if(diff < 0.05f)
                return;
            _collider.radius = _radius;
        }

        private void CleanCollidersList() {
            if (_collideWith.Count <= 0) return;
            foreach (var kp in _collideWith) {
                var cell = kp.Value;
                // A null value covers both a destroyed cell and a circle collider whose object had
                // no DeformableController when it was added.
                if (cell == null || cell.IsDestroying || !cell.gameObject.activeInHierarchy)
                {
                    _toRemoveFromCollideWith.Add(kp.Key);
                }
            }
            if (_toRemoveFromCollideWith.Count > 0) {
                foreach (var id in _toRemoveFromCollideWith)
                    _collideWith.Remove(id);
                _toRemoveFromCollideWith.Clear();
            }
        }

        private bool HandleDeformation(float step) {
            if (_vertsCurrent == null || _vertsMoveInfo == null)
                return false;
            foreach (var info in _vertsMoveInfo) {
                // The position is read before this pass's offsets are set, so offsets found below
                // take effect only on a later pass.
                info.SetScale(_radius * 2);
                info.Tick(step);
                _vertsCurrent[info.index] = info.CalculatePosition;
                info.SetOffset(0, false);
                
                if (_collideWith.Count == 0 && _collideBorder.Count == 0) {
                    continue;
                }
                
                // The vertex's world position is the cell position plus the vertex's local
                // position, with no rotation applied.
                float vertX = Position.x + info.LocalVertPosition.x;
                float vertY = Position.y + info.LocalVertPosition.y;
                foreach (var kp in _collideWith)
                {
                    var neighbor = kp.Value;

                    float diffX = neighbor.Position.x - vertX;
                    float diffY = neighbor.Position.y - vertY;
                    
                    float dst = diffX * diffX + diffY * diffY;

                    // dst is a squared distance compared with the squared radius, so only vertices
                    // inside the neighbour's circle are pushed.
                    if(dst >= neighbor.GetRadiusSqr()) //no impact
                        continue;
                    
                    // Worked example with both radii 1 and the vertex 0.5 from the neighbour's
                    // centre: startImpact is 1, distance is 1.5, impact is 1 minus 1.5/2 = 0.25;
                    // above 0.15 it becomes 0.25 minus (1.1 squared minus 1) = 0.04, giving an
                    // offset of 0.04.
                    float startImpact = Radius / ((Radius + neighbor.Radius) / 2f);
            
                    float distance = Radius + Mathf.Sqrt(dst);
                    float impact = 1 - distance / (Radius + neighbor.Radius);
                    
                    // Past 0.15 the squared term falls faster than impact rises, so deeper
                    // overlaps end with a smaller offset.
                    if (impact > 0.15f)
                    {
                        float diff = impact - 0.15f + 1;
                        diff *= diff;
                        impact -= diff - 1;
                    }
            
                    if (impact > 0) {
                        float offset = impact / (startImpact);
                        info.SetOffset(offset, true);
                    }
                }

                // diff is how far the vertex lies beyond the border on its outer side; with Radius
                // 2, a diff of 0.4 gives an offset of 0.2, and any diff of 1 or more is capped at
                // 0.5.
                foreach (var kp in _collideBorder)
                {
                    var border = kp.Value;
                    float diff = 0;
                    switch (border.Side)
                    {
                        case BorderSide.Left:
                            diff = border.Position.x - vertX;
                            break;
                        case BorderSide.Right:
                            diff = vertX - border.Position.x;
                            break;
                        case BorderSide.Bottom:
                            diff = border.Position.y - vertY;
                            break;
                        case BorderSide.Top:
                            diff = vertY - border.Position.y;
                            break;
                    }

                    if (diff > 0)
                    {
                        info.SetOffset(Mathf.Min(0.5f, diff / Radius), true);
                    }
                }
            }
            // Returns true even with no contacts, so the mesh is still uploaded every pass.
            return true;
        }
        
        private void OnTriggerEnter2D(Collider2D col) {
            if (IsDestroying)
                return;
            
            int instanceID = col.GetInstanceID();
            if (col is CircleCollider2D)
            {
                // Circle colliders are taken as other cells; the component lookup may return null,
                // which CleanCollidersList later removes.
                if(!_collideWith.ContainsKey(instanceID))
                    _collideWith.Add(instanceID, col.GetComponent<DeformableController>());
            }
            else if (col is BoxCollider2D)
            {
                if (_collideBorder.ContainsKey(instanceID)) return;
                BorderSide side;
                Vector3 pos = col.transform.position;
                // Side comes from where the box sits, y before x: a box at (0, 12) is Top, one at
                // (15, 0) is Right, and anything within 10 of zero in y and not beyond 10 in x is
                // Left. The position is stored once, at entry.
                if (pos.y > 10f) side = BorderSide.Top;
                else if (pos.y < -10f) side = BorderSide.Bottom;
                else if (pos.x > 10f) side = BorderSide.Right;
                else side = BorderSide.Left;
                _collideBorder.Add(instanceID, new BorderInfo {Side = side, Position = pos});
            }
        }
        
        /// <summary>
        /// There is no IsDestroying check here, so exits still drop their entries while the cell is
        /// being destroyed.
        /// </summary>
        private void OnTriggerExit2D(Collider2D col) {
            int instanceID = col.GetInstanceID();
            if (col is CircleCollider2D)
                _collideWith.Remove(instanceID);
            else if (col is BoxCollider2D)
                _collideBorder.Remove(instanceID);
        }

        public override void HideAndDestroy(bool fast = false) {
            base.HideAndDestroy(fast);
            // Clearing drops references to other cells so no old contacts remain once the cell is
            // hidden.
            _collideWith.Clear();
            _collideBorder.Clear();
        }

        /// <summary>
        /// Snapshot of a border's side and world position taken at trigger entry.
        /// </summary>
        private struct BorderInfo
        {
            public BorderSide Side;
            public Vector3 Position;
        }
    }
}
