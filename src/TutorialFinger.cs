/*
 * Singleton tutorial pointer that sits beside a chosen side of another RectTransform and bobs
 * toward it without end. Awake registers the instance and measures the finger's larger world-space
 * side. Friction rotates the right-facing graphic to point at the target edge, places it one and a
 * half sizes away, and starts an endless yoyo tween to half a size away, killing any previous
 * tween first.
 */
using DG.Tweening;
using UnityEngine;

public class TutorialFinger : MonoBehaviour
{
    public enum Side
    {
        Up,
        Down,
        Left,
        Right
    }

    private static TutorialFinger instance;

    private static readonly Vector2 GraphicsOrientation = Vector2.right;

    public static TutorialFinger Instance
    {
        // Null until a TutorialFinger's Awake has run; the most recently woken one is returned.
        get { return instance; }
    }

    private RectTransform _rt;

    private float _maxDimension;

    private Tween _tweener;

    void Awake()
    {
        instance = this;

        _rt = GetComponent<RectTransform>();

        // Unity orders the corners bottom-left, top-left, top-right, bottom-right. Only the larger
        // side is kept.
        Vector3[] worldCorner = new Vector3[4];
        _rt.GetWorldCorners(worldCorner);

        var height = Mathf.Abs(worldCorner[0].y - worldCorner[1].y);
        var width = Mathf.Abs(worldCorner[0].x - worldCorner[3].x);
        // Measured once at Awake, so later scale changes to the finger do not affect the offsets.
        _maxDimension = Mathf.Max(width, height);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Friction(RectTransform otherRect, Side side)
    {
        gameObject.SetActive(true);


        Vector3[] worldCorner = new Vector3[4];
        otherRect.GetWorldCorners(worldCorner);

        Vector3 destination, wiggle;

        switch (side)
        {
            case Side.Up:
            {
                var corner1 = worldCorner[1];
                var corner2 = worldCorner[2];

                // Midpoint of the top edge: corners (0,10) and (20,10) give (10,10); with
                // _maxDimension 4 the finger starts at (10,16) and bobs to (10,12).
                var actualP = (corner2 + corner1) / 2f;

                // The angle from right to down is 90, so a rotation of -90 turns the graphic to
                // point down at the edge.
                transform.rotation = Quaternion.Euler(0, 0, -Vector2.Angle(GraphicsOrientation, Vector2.down));

                destination = actualP + new Vector3(0, _maxDimension + _maxDimension / 2f, 0);
                wiggle = actualP + new Vector3(0, _maxDimension / 2f, 0);
                break;
            }
            case Side.Down:
            {
                var corner1 = worldCorner[0];
                var corner2 = worldCorner[3];

                var actualP = (corner1 + corner2) / 2f;

                // A rotation of +90 turns the graphic upward, toward the bottom edge above it.
                transform.rotation = Quaternion.Euler(0, 0, Vector2.Angle(GraphicsOrientation, Vector2.up));

                destination = actualP - new Vector3(0, _maxDimension + _maxDimension / 2f, 0);
                wiggle = actualP - new Vector3(0, _maxDimension / 2f, 0);
                break;
            }
            case Side.Right:
            {
                var corner1 = worldCorner[2];
                var corner2 = worldCorner[3];

                var actualP = (corner2 + corner1) / 2f;

                // The angle is 180, so the graphic flips to point left at the right edge.
                transform.rotation = Quaternion.Euler(0, 0, -Vector2.Angle(GraphicsOrientation, Vector2.left));

                destination = actualP + new Vector3(_maxDimension + _maxDimension / 2f, 0, 0);
                wiggle = actualP + new Vector3(_maxDimension / 2f, 0, 0);
                break;
            }
            // Side.Left lands here: left edge, finger placed to the left, rotation 0 since the
            // graphic already faces right.
            default:
            {
                var corner1 = worldCorner[0];
                var corner2 = worldCorner[1];

                var actualP = (corner1 + corner2) / 2f;

                transform.rotation = Quaternion.Euler(0, 0, -Vector2.Angle(GraphicsOrientation, Vector2.right));

                destination = actualP - new Vector3(_maxDimension + _maxDimension / 2f, 0, 0);
                wiggle = actualP - new Vector3(_maxDimension / 2f, 0, 0);
                break;
            }
        }

        // Killing the old loop before repositioning keeps two endless tweens from fighting over
        // position.
        if (_tweener != null)
            _tweener.Kill();

        transform.position = destination;
        // Loops of -1 never end; Yoyo moves back and forth between destination and wiggle, 0.8
        // seconds each way.
        _tweener = transform
            .DOMove(wiggle, 0.8f)
            .SetEase(Ease.InSine)
            .SetLoops(-1, LoopType.Yoyo);
    }
}
