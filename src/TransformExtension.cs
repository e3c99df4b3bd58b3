/*
 * Transform helpers for destroying all children and for finding the first child that is itself
 * active.
 */
using UnityEngine;

public static class TransformExtension
{
    public static int DestroyAllChildren(this Transform tr) {
        int childCount = tr.childCount;

        // Destroy takes effect at the end of the frame, so the returned count is the number of
        // children scheduled for destruction.
        for (int i = childCount - 1; i >= 0; i--)
            Object.Destroy(tr.GetChild(i).gameObject);

        return childCount;
    }

    public static T FirstActiveChild<T>(this Transform tr) {
        T module = default;
        for (int i = 0; i < tr.childCount; i++)
        { 
            var child = tr.GetChild(i);
            // activeSelf ignores the parents' state. If no active child has a T, the method
            // returns default.
            if (!child.gameObject.activeSelf)
                continue;
    
            module = child.GetComponent<T>();
            if (module != null)
                break;
        }
        return module;
    }

    public static Transform FirstActiveChild(this Transform tr) {
        for (int i = 0; i < tr.childCount; i++)
        {
            var child = tr.GetChild(i);
            if (child.gameObject.activeSelf)
                return child;
        }
        return null;
    }
}
