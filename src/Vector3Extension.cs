/*
 * Extension helpers for 2D math on Vector3: rotation in the XY plane and dropping z.
 */
using UnityEngine;

public static class Vector3Extension {
    /// <summary>
    /// Rotate degree counterclockwise
    /// </summary>
    public static Vector3 Rotate(this Vector3 v, float degrees) {
        // Standard 2D rotation with z carried through unchanged; for example, (1, 0, 5) rotated by
        // 90 gives about (0, 1, 5).
        float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);

        float tx = v.x;
        float ty = v.y;

        return new Vector3(cos * tx - sin * ty,
            sin * tx + cos * ty, v.z);
    }

    public static Vector2 ToVector2(this Vector3 v) {
        return new Vector2(v.x, v.y);
    }
}
