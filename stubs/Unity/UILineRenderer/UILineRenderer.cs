// Stand-in for UnityEngine.UI.Extensions.UILineRenderer (UI Extensions): a line graphic through points.
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : Graphic
    {
        public bool UseNativeSize { get; set; }

        public bool RelativeSize { get; set; }

        public Vector2[] Points { get; set; }
    }
}
