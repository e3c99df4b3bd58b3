/*
 * Moves a pooled round cell by setting its 2D rigidbody velocity each physics step from three
 * parts: spawn inertia that fades to zero, a velocity eased toward the last server target, and a
 * correction that drains the gap to the last server position. Init must run first. Each frame,
 * Tick eases the displayed radius and caches the transform position, and SetMovement measures the
 * server gap against that cached position. Mass is treated as area, so the radius is sqrt(mass /
 * π). HideAndDestroy switches the state so that Tick plays a shrink animation, after which
 * ReturnToPool is called.
 */
using System;
using UnityEngine;
using UnityEngine.ApiProxy;
using Battle.Skins;
using Managers;
using Utils;

namespace Battle.CellsControllers
{
    public abstract class RigidBodyMovementCell : MonoBehaviourManual, ITickable, IFixedTickable, ICell
    {
        private const float AnimationTime = 0.4f;
        private const float InertiaSlowDownTime = 1f;
        private const float GraphicsScaleCorrection = 1.03f; // Делаем наши сферы чуть больше для более плавного отображения

        [SerializeField] protected Renderer _cellGraphics;
        [SerializeField] private Transform _texts;
        [SerializeField] private Rigidbody2D _rigidBody;
        [SerializeField] private int _objectId = -1;
        [SerializeField] private CellRenderer _customCellRenderer;
        
        private Vector2 _targetVelocity = Vector3.zero;
        private Vector2 _velocity = Vector3.zero;
        /// <summary>
        /// Remaining gap to the last server position. FixedTick drains a share of it every step,
        /// and SetMovement replaces it.
        /// </summary>
        private Vector2 _serverPositionDifference = Vector3.zero;
        private Vector2 _serverPosition = Vector3.zero;
        private float _inertiaTickedTime = 0f;
        private Vector2 _inertia = Vector2.zero;
        private Vector2 _inertiaInitial = Vector2.zero;
        /// <summary>
        /// Read from the transform in Tick. CheckFieldBounds may snap it to the board edge, and the
        /// next Tick overwrites it again.
        /// </summary>
        private Vector2 _cachedPosition;
        private Vector2 _inertiaAndVelocity;

        /// <summary>
        /// _radiusCurrent is the displayed radius that eases toward _radius, and _radiusLerp stays
        /// true until the two meet.
        /// </summary>
        protected float _radiusCurrent;
        protected float _radius;
        protected float _radiusSqr;
        protected bool _radiusLerp = false;
        
        private float _animationTime = 0f;
        private Vector3 _startingScale;
        private Vector3 _targetScale;
        protected CellState _state = CellState.Normal;
        
        [SerializeField] private int _mass; // не совсем точная, но актуальная масса
        
        /// <summary>
        /// Holds the radius last used for depth sorting, without the random jitter, so an unchanged
        /// radius skips resorting.
        /// </summary>
        private float _currentSortingOrder;
        private SkinData _skinData;
        
        
        public abstract void ReturnToPool();
        public bool IsDestroying => _state == CellState.Destroying;

        public virtual void Init(SpawnObjects.SpawnData data)
        {
            _objectId = data.ObjectId;
            _mass = data.Mass;
            _state = CellState.Normal;
            _inertiaInitial = _inertia = data.Inertia;
            _inertiaTickedTime = 0f;
            _velocity = _targetVelocity = Vector3.zero;
            _serverPositionDifference = Vector3.zero;
            // A mass of 100 gives _radiusSqr ≈ 31.83 and a radius of ≈ 5.64.
            _radiusSqr = _mass / Mathf.PI;
            _radius = _radiusCurrent = Mathf.Sqrt(_radiusSqr);
            _radiusLerp = true;
            // Because _radiusCurrent already equals _radius, this call snaps at once, clears
            // _radiusLerp and applies the full scale without easing.
            HandleRadius(Time.deltaTime);
            ResortRenderOrder(_radiusCurrent, true);
            transform.localPosition = _cachedPosition = data.Position;
            _rigidBody.velocity = _inertia;
        }

        public virtual void Tick(float dt)
        {
            switch (_state)
            {
                case CellState.Destroying:
                    ProcessScale(dt);
                    break;
                case CellState.Normal:
                    HandleRadius(dt);
                    _cachedPosition = transform.localPosition;
                    break;
            }
        }

        public virtual void FixedTick(float dt)
        {
            if (_state != CellState.Normal) return;
            SlowDownInertia(dt);

            SmoothVelocity(dt);
            _inertiaAndVelocity = _inertia + _velocity;
            
             
            if (_serverPositionDifference.x != 0 || _serverPositionDifference.y != 0)
            {
                // With dt 0.02, lerpK is 0.04, so a gap of (1, 0) shrinks by 0.04 to 0.96, and
                // closedGap * 3 / lerpK adds 3 to x. That is three times the remaining gap per
                // second. Once dt reaches 0.5, Lerp clamps and the whole gap is taken in one step.
                var lerpK = dt * 2;
                var closedGap = Vector2.Lerp(Vector2.zero, _serverPositionDifference, lerpK);
                _serverPositionDifference -= closedGap;
                 _inertiaAndVelocity = new Vector2(
                     _inertiaAndVelocity.x + closedGap.x * 3f / lerpK, 
                     _inertiaAndVelocity.y + closedGap.y * 3f / lerpK);
            }
 
            CheckFieldBounds();
            _rigidBody.velocity = _inertiaAndVelocity;
        }

        /// <summary>
        /// Unity editor callback that resizes the graphics and texts from the serialized mass, so
        /// the inspector preview matches the runtime size.
        /// </summary>
        private void OnValidate()
        {
            _radius = Mathf.Sqrt(_mass / Mathf.PI);
            float d = _radius * 2 * GraphicsScaleCorrection; // Диаметр равен удвоенному радиусу
            Vector3 scale = new Vector3(d, d, 1);
            _cellGraphics.transform.localScale = scale;
            if (_texts != null) _texts.localScale = scale;
        }

        public float GetCurrentRadius()
        {
            return _radiusCurrent;
        }

        public float GetRadiusSqr()
        {
            return _radiusSqr;
        }


        public void SetMovement(MoveObjects.MovementData data)
        {
            SetMovement(data.Velocity, data.ServerPosition);
        }

        /// <summary>
        /// Uses the position cached by the last Tick, so the gap is measured from where the cell
        /// was last drawn.
        /// </summary>
        public void SetMovement(Vector2 targetVelocity, Vector2 serverPosition)
        {
            _serverPosition = serverPosition;
            _serverPositionDifference = _serverPosition - _cachedPosition;
            _targetVelocity = targetVelocity;
        }

        public virtual void Stop()
        {
            _inertiaInitial = _inertia = Vector2.zero;
            _targetVelocity = _velocity = Vector2.zero;
        }


        /// <summary>
        /// Goes through AddMass with the difference, so the displayed radius eases to the new size.
        /// For example, going from 100 to 150 adds 50.
        /// </summary>
        public void SetMass(int mass)
        {
            AddMass(mass - _mass);
        }

        public void ResortRenderOrder()
        {
            ResortRenderOrder(_radiusCurrent, false);
        }

        /// <summary>
        /// Places the graphics at z = -(radius + up to 0.01 of random jitter), so cells are
        /// depth-ordered by size and equal radii rarely tie. The texts get -ceil of that value, a z
        /// no greater than the graphics. For example, radius 5.64 with jitter 0.005 gives a
        /// graphics z of -5.645 and a text z of -6.
        /// </summary>
        protected virtual void ResortRenderOrder(float orderByRadius, bool forced)
        {
            if (!forced && _currentSortingOrder == orderByRadius) return;
            var d = orderByRadius + UnityEngine.Random.Range(0f, 0.01f);
            _cellGraphics.transform.localPosition = new Vector3(0, 0, -d);
            if (_texts!=null)
            {
                var intD = Mathf.CeilToInt((d));
                _texts.localPosition = new Vector3(0, 0, -intD);
            }
            _currentSortingOrder = orderByRadius;
        }

        private void ProcessScale(float dt)
        {
            // Over 0.4 s the scale eases from the size captured in HideAndDestroy down to zero,
            // and at 0.2 s progress is 0.5. The Vector2 is widened with z = 0.
            _animationTime += dt;
            var progress = Mathf.Clamp01(_animationTime / AnimationTime);
            Vector2 scale;
            scale.x = EaseFunctions.EaseOutSine(_startingScale.x, _targetScale.x, progress);
            scale.y = EaseFunctions.EaseOutSine(_startingScale.y, _targetScale.y, progress);
            _cellGraphics.transform.localScale = scale;
            if (_texts != null) _texts.transform.localScale = scale;

            if (progress < 1f) return;
            ReturnToPool();
        }
        
        private void SlowDownInertia(float deltaTime)
        {
            // A zero initial inertia means there is nothing to fade, so the timer does not
            // advance.
            if(_inertiaInitial.x == 0f && _inertiaInitial.y == 0f) return;
            _inertiaTickedTime += deltaTime;
            var curveTime = _inertiaTickedTime / InertiaSlowDownTime;
            // Fades linearly over one second, so an initial (4, 0) becomes (3, 0) after 0.25 s.
            // Lerp clamps past 1, and the values are then zeroed so later calls return early.
            _inertia = Vector2.Lerp(_inertiaInitial, Vector2.zero, curveTime);
            if (curveTime >= 1f) { _inertiaInitial = Vector2.zero; _inertia = Vector2.zero; }
        }
        
        private void SmoothVelocity(float deltaTime)
        {
            if(_targetVelocity.x == _velocity.x && _targetVelocity.y == _velocity.y) return;
            // Velocity changes by at most 100 units per second, so at dt 0.02 going from 0 to 10
            // takes five steps.
            _velocity = Vector2.MoveTowards(_velocity, _targetVelocity, 100f * deltaTime);
        }
        private void CheckFieldBounds()
        {
            // A cell within 0.1 of an edge and moving outward loses that velocity component, and
            // its cached position is set exactly on the edge. Moving inward passes untouched. The
            // margin uses the target radius, not the displayed one. With boardSize 100 and radius
            // 5, the left test fires below x = -44.9 and snaps to -45. Only _cachedPosition
            // changes here.
            bool isMapBounds = false;
            var pos = _cachedPosition;
            var halfBoard = GameBoard.boardSize/2f;
            if (pos.x < -halfBoard + _radius + 0.1f)
            {
                if (_inertiaAndVelocity.x < 0)
                {
                    _inertiaAndVelocity.x = 0;
                    pos.x = -halfBoard + _radius;
                    isMapBounds = true;
                }
            } else if (pos.x > halfBoard - _radius - 0.1f)
            {
                if (_inertiaAndVelocity.x > 0)
                {
                    _inertiaAndVelocity.x = 0;
                    pos.x = halfBoard - _radius;
                    isMapBounds = true;
                }   
            }

            if (pos.y < -halfBoard + _radius + 0.1f)
            {
                if (_inertiaAndVelocity.y < 0)
                {
                    _inertiaAndVelocity.y = 0;
                    pos.y = -halfBoard + _radius;
                    isMapBounds = true;
                }   
            } else if (pos.y > halfBoard - _radius - 0.1f)
            {
                if (_inertiaAndVelocity.y > 0)
                {
                    pos.y = halfBoard - _radius;
                    _inertiaAndVelocity.y = 0;
                    isMapBounds = true;
                }
            }

            if (isMapBounds)
            {
                _cachedPosition = pos;
            }
        }
        
        
        private void HandleRadius(float dt)
        {
            // Each call closes 5·dt of the gap, so easing from 5 toward 10 at dt 0.02 reaches 5.5.
            // Mathf.Approximately ends the easing by snapping to _radius.
            if (!_radiusLerp) return;
            _radiusCurrent = Mathf.Lerp(_radiusCurrent, _radius, dt * 5f);
            if (Mathf.Approximately(_radiusCurrent, _radius))
            {
                _radiusCurrent = _radius;
                _radiusLerp = false;
            }

            float d = _radiusCurrent * 2 * GraphicsScaleCorrection; // Диаметр равен удвоенному радиусу
            Vector3 scale = new Vector3(d, d, 1);
            _cellGraphics.transform.localScale = scale;
            if (_texts != null) _texts.localScale = scale;
        }
        

        /// <summary>
        /// The last velocity sent to the rigidbody, including server correction and edge clamping.
        /// </summary>
        public Vector2 Speed => _inertiaAndVelocity;
        public int ObjectId => _objectId;
        public int Mass => _mass;
        public Vector2 Position => _cachedPosition;
        public float Radius => _radius;
        
        /// <summary>
        /// In the Normal state, fast or off-screen cells go straight to the pool, and otherwise the
        /// shrink animation starts and Tick drives it. A pooled cell is returned again only if it
        /// is still active in the hierarchy. Repeated calls while destroying are ignored.
        /// </summary>
        public virtual void HideAndDestroy(bool fast = false)
        {
            switch (_state)
            {
                case CellState.Normal:
                {
                    if (fast || !IsVisible())
                    {
                        ReturnToPool();
                        return;
                    }
                    _startingScale = _cellGraphics.transform.localScale;
                    _targetScale = Vector3.zero;
                    _animationTime = 0f;
                    _state = CellState.Destroying;
                    enabled = true;
                    break;
                }  
                case CellState.Pooled:
                {
                    if(gameObject.activeInHierarchy) ReturnToPool();
                    break;
                }  
                case CellState.Destroying: break;
            }
        }

        /// <summary>
        /// Negative values shrink the cell, and Tick eases the displayed radius toward the new one.
        /// </summary>
        public virtual void AddMass(int mass)
        {
            _mass += mass;
            // The square of the radius is kept for distance checks without a square root.
            _radiusSqr = _mass / Mathf.PI;
            _radius = Mathf.Sqrt(_radiusSqr);
            _radiusLerp = true;
        }

        public bool IsVisible()
        {
            return _cellGraphics.isVisible;
        }


        public void SetSkin(SkinData skinData)
        {
            
            // The explicit cast throws InvalidCastException unless the skin is a PlayerSkinData.
            var playerSkin = (PlayerSkinData)skinData;
            _customCellRenderer.texture = SkinsManager.GetTexture(playerSkin);
            _customCellRenderer.color = skinData.TextureColor;
            _skinData = skinData;
        }

        public SkinData GetSkin()
        {
            return _skinData;
        }

        public Color GetColor()
        {
            // SetSkin must have run first, otherwise _skinData is null.
            return _skinData.RealColor;
        }
    }
}
