/*
 * Rotation and signed-angle helpers for 2D vectors.
 */
using UnityEngine;

public static class Vector2Extension
{          
    /// <summary>
    /// Rotates counterclockwise by degrees: (1, 0) by 90 gives about (0, 1).
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees) {
        float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
     
        float tx = v.x;
        float ty = v.y;
        v.x = (cos * tx) - (sin * ty);
        v.y = (sin * tx) + (cos * ty);
      
        return v;
    }

    /// <summary>
    /// Returns a signed angle in degrees, negative when otherVector lies clockwise: (1, 0) to (0,
    /// -1) gives -90.
    /// </summary>
    public static float AngleBetween(this Vector2 thisVector, Vector2 otherVector)
    {
        Vector2 leftNormal = new Vector2(-thisVector.y, thisVector.x);
        float dirSize = Vector2.Dot(leftNormal, otherVector) < 0 ? -1 : 1;
        return Vector2.Angle(thisVector, otherVector) * dirSize;
    }
}
