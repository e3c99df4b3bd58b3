/*
 * A pooled food sprite that animates in when it spawns and animates out toward whatever eats it.
 * Setup runs on each spawn: it picks a random sprite and rotation, then either starts the Appear
 * animation or shows the item at full size. EatBy either returns the item to the pool at once or
 * starts Disappear, shrinking it while sliding it toward the eater. Tick advances the current
 * animation through ProcessAnimations, which eases scale and position over AnimationTime. When an
 * animation ends, Tick moves the state to Normal or hands the item back to its pool.
 */
using MiriZa.SDK.Pooling;
using UnityEngine;
using Utils;

public class Food : MonoBehaviour, IPooled<Food>
{
    #region Types

    public enum State
    {
        Appear,
        Normal,
        Disappear,
        Pooled
    }

    #endregion


    #region Properties

    private const float AnimationTime = 0.3f;

    /// <summary>
    /// One generator shared by all instances; Next's upper bound is exclusive, so every sprite
    /// index can be picked.
    /// </summary>
    private static readonly System.Random Rand = new System.Random();

    public Vector2 Position;
    public int FoodId = 0;

    [SerializeField] private SpriteRenderer _spriteRenderer;
    [SerializeField] private Sprite[] _foodSprites;
    private float _animationTime = 0;
    private State _state;

    private Vector3 _targetScale;
    private Vector3 _startingScale;

    private Vector2 _targetPosition;
    private Vector2 _startingPosition;

    #endregion


    #region Main_Methods

    public void Setup(bool effectsEnabled, SpawnObjects.SpawnData info)
    {
        FoodId = info.ObjectId;
        Position = info.Position;
        _spriteRenderer.sprite = _foodSprites[Rand.Next(0, _foodSprites.Length)];
        // Random.Range with int arguments gives whole-degree angles from 0 to 299.
        transform.SetPositionAndRotation(Position, Quaternion.Euler(0, 0, Random.Range(0, 300)));

        // Start and target are equal, so the Appear animation scales the item without moving it.
        _targetPosition = _startingPosition = Position;

        // The grow-in effect plays only with effects on, the camera zoomed in to size 100 or less,
        // and the food on screen; otherwise it appears at full size.
        if (effectsEnabled && GameBoardBase.Instance.battleCamera.orthographicSize <= 100 &&
            CameraWorldRaycaster.IsFoodVisible(Position))
        {
            transform.localScale = _startingScale = Vector3.zero;
            _targetScale = Vector3.one;
            _state = State.Appear;
            _animationTime = 0;
        }
        else
        {
            transform.localScale = _targetScale = Vector3.one;
            _state = State.Normal;
        }
    }

    public void EatBy(bool effectsEnabled, Vector3 initiatorPosition, bool fast = false)
    {
        // Offset of length 3 toward the eater. With the eater at (10,0) and the food at (4,0),
        // (6,0) normalizes to (1,0), and the target becomes (7,0).
        var vector = initiatorPosition - transform.localPosition;
        vector.Normalize();
        vector *= 3;

        // Skips the animation when it would not be seen; the zoom cutoff here is 150, unlike the
        // 100 used in Setup.
        if (fast || !effectsEnabled || GameBoardBase.Instance.battleCamera.orthographicSize > 150 ||
            !CameraWorldRaycaster.IsFoodVisible(transform.localPosition))
            ReturnToPool();
        else
        {
            _targetScale = Vector3.zero;
            _startingScale = transform.localScale;

            _startingPosition = transform.localPosition;
            _targetPosition = transform.localPosition + vector;

            _state = State.Disappear;
            _animationTime = 0;
        }
    }

    #endregion


    #region Tick

    public bool IsTickable()
    {
        return _state == State.Appear || _state == State.Disappear;
    }

    /// <summary>
    /// Returns true when no animation is left to run. Normal and Pooled return true at once; the
    /// animated states return true on the tick that completes them.
    /// </summary>
    public bool Tick(float delta)
    {
        switch (_state)
        {
            case State.Normal:
            case State.Pooled:
                return true;

            case State.Appear:
                var appearResult = ProcessAnimations(delta);
                if (appearResult) _state = State.Normal;
                return appearResult;

            case State.Disappear:
                var disappearResult = ProcessAnimations(delta);
                if (disappearResult) ReturnToPool();
                return disappearResult;
        }

        return true;
    }

    private bool ProcessAnimations(float delta)
    {
        _animationTime += delta;

        // Progress from 0 to 1: 0.15 s elapsed gives 0.5, and anything from 0.3 s on clamps to 1.
        var lerpFactor = Mathf.Clamp01(_animationTime / AnimationTime);

        var finished = lerpFactor >= 1;

        // Growing (Appear) uses EaseOutBack, which can pass the target before settling; shrinking
        // (Disappear) uses EaseOutSine.
        var easeOut = _targetScale.x > _startingScale.x;
        var newScale = new Vector2
        {
            x = easeOut
                ? EaseFunctions.EaseOutBack(_startingScale.x, _targetScale.x, lerpFactor)
                : EaseFunctions.EaseOutSine(_startingScale.x, _targetScale.x, lerpFactor),
            y = easeOut
                ? EaseFunctions.EaseOutBack(_startingScale.y, _targetScale.y, lerpFactor)
                : EaseFunctions.EaseOutSine(_startingScale.y, _targetScale.y, lerpFactor)
        };

        transform.localScale = newScale;

        var newPosition = new Vector2
        {
            x = EaseFunctions.EaseOutSine(_startingPosition.x, _targetPosition.x, lerpFactor),
            y = EaseFunctions.EaseOutSine(_startingPosition.y, _targetPosition.y, lerpFactor)
        };

        transform.localPosition = newPosition;

        return finished;
    }

    #endregion


    #region Pool_Methods

    public PoolEntry<Food> PoolEntry { get; set; }

    /// <summary>
    /// PoolEntry must have been set by the owning pool before this is called.
    /// </summary>
    public void ReturnToPool()
    {
        _state = State.Pooled;
        PoolEntry.Pool.Return(this);
    }

    #endregion
}
