/*
 * Drives a circular board object whose area equals its mass. Init sizes and places it from spawn
 * data and gives it a starting velocity, Tick moves it by that velocity each frame, and FixedTick
 * decays the velocity linearly to zero over one second and clamps the position inside the square
 * board. Once the velocity is zero, the next Tick disables the component, and OnDisable queues its
 * removal from the manual tick loops; Init or HideAndDestroy enables it again. HideAndDestroy
 * either pools the object at once or starts a shrink animation that pools it when it ends.
 */
using Battle.Skins;
using MiriZa.SDK.Core;
using UnityEngine;
using UnityEngine.ApiProxy;
using Utils;

namespace Battle.CellsControllers
{
    public abstract class ManualMovementCell : MonoBehaviourManual, ITickable, IFixedTickable, ICell
    {
        /// <summary>
        /// Length in seconds of the shrink to zero scale that HideAndDestroy starts.
        /// </summary>
        private const float AnimationTime = 0.3f;
        private const float InertiaSlowDownTime = 1; // In seconds
        /// <summary>
        /// Multiplier on the diameter when setting local scale, so the graphic is drawn slightly
        /// larger than the radius used for the board bounds.
        /// </summary>
        private const float GraphicsScaleCorrection = 1.03f;

        #region Internal Inertia
        private float _inertiaTickedTime = 0;
        private Vector2 _inertia = Vector2.zero;
        /// <summary>
        /// Velocity captured at Init, which SlowDownInertia interpolates from; zeroing a component
        /// here stops the lerp from bringing that component back.
        /// </summary>
        private Vector2 _inertiaInitial = Vector2.zero;
        #endregion

        private float _animationTime = 0;

        protected CellState _state = CellState.Normal;

        [SerializeField] private int _objectId = -1;
        private Vector2 _cachedPosition;
        private Vector3 _startingScale;
        private Vector3 _targetScale;

        protected float _radiusCurrent;
        protected float _radius;

        [SerializeField] private int _mass;

        /// <summary>
        /// Set by FixedTick when inertia is zero; the next Normal Tick then disables the component.
        /// </summary>
        private bool _stopped = false;

        public abstract void ReturnToPool();
        public abstract bool IsVisible();
        public abstract void SetSkin(SkinData skinData);
        public abstract SkinData GetSkin();

        public abstract Color GetColor();

        public bool IsDestroying =>_state == CellState.Destroying;
        
        public virtual void Init(SpawnObjects.SpawnData data)
        {
            _objectId = data.ObjectId;
            _mass = data.Mass;
            _state = CellState.Normal;
            // Radius comes from area equals mass: mass 100 gives sqrt(100 / π) ≈ 5.64, and the
            // next line turns that into a scale of 5.64 × 2 × 1.03 ≈ 11.62.
            _radius = _radiusCurrent = Mathf.Sqrt(_mass / Mathf.PI);

            var graphicSize = _radiusCurrent * 2 * GraphicsScaleCorrection;
            var targetScale = new Vector3(graphicSize, graphicSize, 1);

            transform.localScale = targetScale;

            _inertiaInitial = _inertia = data.Inertia;
            _inertiaTickedTime = 0;

            transform.localPosition = _cachedPosition = data.Position;
            
            _stopped = false;
            // A cell that stopped earlier disabled itself, so it has to be enabled again to rejoin
            // the tick loops.
            enabled = true;
        }
        public void Tick(float dt)
        {
            switch (_state)
            {
                // A cell that is being destroyed only animates its scale and no longer moves.
                case CellState.Destroying: ProcessScale(dt); break;
                case CellState.Normal:
                    if (_stopped)
                    {
                        // Disabling queues removal from both tick dictionaries, so a cell at rest
                        // is not ticked again until it is re-enabled.
                        enabled = false;
                        break;
                    }

                    ProcessMoveByInertia(dt);
                    break;
            }
        }

        public void FixedTick(float dt)
        {
            if (_stopped) return;

            SlowDownInertia(dt);

            // The exact zero test works because SlowDownInertia and the bounds clamp assign zero
            // directly rather than approaching it.
            _stopped = _inertia.x == 0 && _inertia.y == 0;

            CheckFieldBounds();
        }

        /// <summary>
        /// Unity calls this in the editor when serialized fields change, so editing the mass
        /// resizes the object with the same formula Init uses.
        /// </summary>
        private void OnValidate()
        {
            _radius = Mathf.Sqrt(_mass / Mathf.PI);

            var graphicSize = _radius * 2 * GraphicsScaleCorrection;
            var targetScale = new Vector3(graphicSize, graphicSize, 1);

            transform.localScale = targetScale;
        }

        private void ProcessMoveByInertia(float dt)
        {
            // The position is cached after translating, and both Position and the bounds check
            // read this cached value.
            transform.Translate(_inertia * dt);
            _cachedPosition = transform.localPosition;
        }

        private void ProcessScale(float dt)
        {
            _animationTime += dt;

            // t reaches 1 once the accumulated time is AnimationTime; with 0.1 s frames it is
            // about 0.33 after the first frame.
            var t = Mathf.Clamp01(_animationTime / AnimationTime);
            Vector2 newScale;
            newScale.x = EaseFunctions.EaseOutSine(_startingScale.x, _targetScale.x, t);
            newScale.y = EaseFunctions.EaseOutSine(_startingScale.y, _targetScale.y, t);

            // Assigning a Vector2 to localScale sets z to 0.
            transform.localScale = newScale;

            if (t < 1) return;

            ReturnToPool();
        }

        private void SlowDownInertia(float deltaTime)
        {
            // A zero starting velocity leaves nothing to decay, which also holds after the final
            // reset below.
            if (_inertiaInitial.x == 0 && _inertiaInitial.y == 0) return;

            _inertiaTickedTime += deltaTime;
            var percent = _inertiaTickedTime / InertiaSlowDownTime;

            // Linear decay: starting at (4, 0), after 0.5 s percent is 0.5 and inertia is (2, 0);
            // Lerp clamps any percent above 1.
            _inertia = Vector2.Lerp(_inertiaInitial, Vector2.zero, percent);
            if (percent >= 1)
            {
                // Final Inertia Reset
                _inertiaInitial = Vector2.zero;
                _inertia = Vector2.zero;
            }
        }

        private void CheckFieldBounds()
        {
            var modified = false;
            var pos = _cachedPosition;
            // The board is a square of side boardSize centered on the origin, and the cell's
            // center is kept at least one radius from each edge; with boardSize 100 and radius 5,
            // x = -48 is clamped to -45.
            var halfBoard = GameBoard.boardSize / 2f;

            // On each axis only velocity pointing out of the board is dropped, so motion along a
            // wall or back inward continues.
            if (pos.x < -halfBoard + _radius)
            {
                pos.x = -halfBoard + _radius;
                
                // Final Inertia Reset
                if(_inertia.x < 0)
                {
                    _inertia.x = 0;
                    _inertiaInitial.x = 0;
                }
                modified = true;
            }
            else if (pos.x > halfBoard - _radius)
            {
                pos.x = halfBoard - _radius;
                
                // Final Inertia Reset
                if(_inertia.x > 0)
                {
                    _inertia.x = 0;
                    _inertiaInitial.x = 0;
                }
                modified = true;
            }

            if (pos.y < -halfBoard + _radius)
            {
                pos.y = -halfBoard + _radius;

                // Final Inertia Reset
                if(_inertia.y < 0)
                {
                    _inertia.y = 0;
                    _inertiaInitial.y = 0;
                }
                modified = true;
            }
            else if (pos.y > halfBoard - _radius)
            {
                pos.y = halfBoard - _radius;

                // Final Inertia Reset
                if(_inertia.y > 0)
                {
                    _inertia.y = 0;
                    _inertiaInitial.y = 0;
                }
                modified = true;
            }

            if (!modified) return;

            // The transform and the cache are written only when a clamp happened.
            transform.localPosition = pos;
            _cachedPosition = pos;
        }

        public int ObjectId => _objectId;
        public int Mass => _mass;
        /// <summary>
        /// Reads the position cached after the last move or clamp instead of reading the transform.
        /// </summary>
        public Vector2 Position => _cachedPosition;
        public float Radius => _radius;
        /// <summary>
        /// Returns the current, decaying velocity rather than the starting one.
        /// </summary>
        public Vector2 Speed => _inertia;

        public virtual void HideAndDestroy(bool fast = false)
        {
            switch (_state)
            {
                case CellState.Normal:
                    // Fast requests and cells that are not visible skip the animation and go to
                    // the pool immediately.
                    if (fast || !IsVisible()) ReturnToPool();
                    else
                    {
                        _startingScale = transform.localScale;
                        _targetScale = Vector3.zero;
                        
                        _animationTime = 0;
                        _state = CellState.Destroying;
                        // A stopped cell has disabled itself, so without this Tick would never
                        // advance the shrink.
                        enabled = true;
                    }

                    break;

                case CellState.Pooled: 
                    // A pooled object is returned again only while it is still active in the
                    // hierarchy.
                    if(gameObject.activeInHierarchy) ReturnToPool();
                    break;
                
                // Repeated calls during the shrink are ignored, so the animation is not restarted.
                case CellState.Destroying: break;
            }
        }
        
        public virtual void AddMass(int mass)
        {
            // The base class only logs a warning and leaves the mass unchanged.
            Log.Warn($"Trying to add mass to \"{nameof(Mass)}\"");
        }
    }
}
