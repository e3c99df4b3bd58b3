/*
 * Adds an extension method that makes a RectTransform fill its parent exactly.
 */
using UnityEngine;

namespace UI.Core.Extensions
{
    public static class RectTransformExtensions
    {
        /// <summary>
        /// Fills the parent: anchors (0,0)-(1,1) and no offsets.
        /// </summary>
        public static void Stretch(this RectTransform rectTransform)
        {
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            // With anchors at the parent's corners, a zero sizeDelta gives the parent's exact
            // size, and a zero anchoredPosition removes any shift.
            rectTransform.sizeDelta = Vector2.zero;
            rectTransform.anchoredPosition = Vector2.zero;
        }
    }
}
