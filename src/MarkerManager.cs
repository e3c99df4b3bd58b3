/*
 * Keeps an edge pointer for each off-screen online teammate from the friends list, pinned to the
 * canvas border in that player's direction. Refresh rebuilds the markers from FriendsHolder. Each
 * Update hides markers for visible players; for the rest it projects the world position into
 * canvas space, finds where the ray from the canvas origin meets the canvas rectangle, and places
 * and rotates the marker there. Start builds the four border lines from the canvas size and must
 * run before Update places a marker.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Scriptable;
using Image = UnityEngine.UI.Image;

public class MarkerManager : MonoBehaviour
{
    [SerializeField]
    private Image _friendMarkerTemplate;

    public static MarkerManager instance;
    public Camera BattleCamera;
    public Camera UICamera;

    public Dictionary<int, Image> markers = new Dictionary<int, Image>();
    private RectTransform canvasRoot;

    /// <summary>
    /// Each border is a segment from one canvas corner to the next, in coordinates centred on the
    /// origin, indexed by the constants below.
    /// </summary>
    private KeyValuePair<Vector2, Vector2>[] borders = new KeyValuePair<Vector2, Vector2>[4];

    private const int TOP = 0;
    private const int RIGHT = 1;
    private const int BOTTOM = 2;
    private const int LEFT = 3;

    private void Start()
    {
        instance = this;
        _friendMarkerTemplate.gameObject.SetActive(false);
        canvasRoot = transform.root.GetComponent<RectTransform>();
        float height = canvasRoot.rect.height;
        float width = canvasRoot.rect.width;
        borders[TOP] = new KeyValuePair<Vector2, Vector2>(new Vector2(width / 2f, height / 2f), new Vector2(-width / 2f, height / 2f));
        borders[LEFT] = new KeyValuePair<Vector2, Vector2>(new Vector2(-width / 2f, height / 2f), new Vector2(-width / 2f, -height / 2f));
        borders[BOTTOM] = new KeyValuePair<Vector2, Vector2>(new Vector2(-width / 2f, -height / 2f), new Vector2(width / 2f, -height / 2f));
        borders[RIGHT] = new KeyValuePair<Vector2, Vector2>(new Vector2(width / 2f, -height / 2f), new Vector2(width / 2f, height / 2f));
    }

    private void Update()
    {
        foreach (var marker in markers)
        {
            var friendId = marker.Key;
            var image = marker.Value;
            if (GameBoard.Instance.IsVisible(friendId))
            {
                //Hide
                if (image.gameObject.activeSelf) image.gameObject.SetActive(false);
            }
            else
            {
                var worldPos = GameBoard.Instance.PlayerCenter(friendId);
                // A zero position counts as no position, and the marker is left as it was.
                if (worldPos == Vector3.zero)
                {
                    continue;
                }

                if (!image.gameObject.activeSelf) image.gameObject.SetActive(true);
                var scPoint = BattleCamera.WorldToScreenPoint(worldPos);
                var point = ConvertScreenToRect(scPoint);
                var border = FindBorderIntersect(point);
                image.rectTransform.anchoredPosition = border;
                var angle = -border.AngleBetween(Vector2.right);

                image.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
            }
        }
    }

    public void Refresh()
    {
        // Clearing first keeps markers.Add from throwing on ids left by an earlier refresh.
        Stop();

        var friends = FriendsHolder.friends.Values;
        foreach (var friend in friends)
        {
            if (!GameBoard.Instance.IsOnline(friend.friendId) || !GameBoard.Instance.TeamMate(friend.friendId)) continue;
            var mark = Instantiate(_friendMarkerTemplate, transform);
            mark.transform.localScale = Vector3.one;
            mark.transform.localPosition = Vector3.zero;
            mark.rectTransform.anchoredPosition = new Vector2(100, 100);

            markers.Add(friend.friendId, mark);
            // New markers start hidden; Update shows them once the player is off-screen and has a
            // position.
            mark.gameObject.SetActive(false);
        }
    }

    public void Stop()
    {
        foreach (Image m in markers.Values) Destroy(m.gameObject);
        markers.Clear();
    }

    /// <summary>
    /// Checks the side edge and the top or bottom edge that the point faces and keeps the nearer
    /// hit, because each border line is infinite. On an 800x600 canvas, point (800,100) meets the
    /// right line at (400,50) and the top line at (2400,300), so (400,50) is kept.
    /// </summary>
    private Vector2 FindBorderIntersect(Vector2 point)
    {
        var border = Vector2.zero;
        if (point.x > 0)
        {
            var vec = LineIntersectionPoint(point, borders[RIGHT].Key, borders[RIGHT].Value);
            if (vec != Vector2.zero) border = vec;
        }
        else
        {
            var vec = LineIntersectionPoint(point, borders[LEFT].Key, borders[LEFT].Value);
            if (vec != Vector2.zero) border = vec;
        }

        if (point.y > 0)
        {
            var vec = LineIntersectionPoint(point, borders[TOP].Key, borders[TOP].Value);
            if (vec != Vector2.zero && border.sqrMagnitude > vec.sqrMagnitude)
            {
                border = vec;
            }
        }
        else
        {
            var vec = LineIntersectionPoint(point, borders[BOTTOM].Key, borders[BOTTOM].Value);
            if (vec != Vector2.zero && border.sqrMagnitude > vec.sqrMagnitude)
            {
                border = vec;
            }
        }

        return border;
    }

    /// <summary>
    /// Solves the line through the origin and playerPoint against the border's line with Cramer's
    /// rule. A zero determinant means the lines are parallel, and the zero vector returned is
    /// treated by callers as no hit.
    /// </summary>
    private Vector2 LineIntersectionPoint(Vector2 playerPoint, Vector2 borderStart, Vector2 borderEnd)
    {
        float A1 = playerPoint.y;
        float B1 = -playerPoint.x;
        float C1 = 0;

        float A2 = borderEnd.y - borderStart.y;
        float B2 = -(borderStart.x - borderEnd.x);
        float C2 = A2 * borderStart.x + B2 * borderStart.y;

        float det = A1 * B2 - A2 * B1;
        if (det == 0)
        {
            return Vector2.zero;
            //Lines are parallel
        }

        return new Vector2((B2 * C1 - B1 * C2) / det, (A1 * C2 - A2 * C1) / det);
    }

    private Vector2 ConvertScreenToRect(Vector2 pos)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRoot, pos, UICamera, out var localPoint);
        return localPoint;
    }
}
