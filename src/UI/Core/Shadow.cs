/*
 * Groups a GameObject, an Image and a Canvas in public fields.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Core
{
    internal class Shadow
    {
        public GameObject GameObject;
        public Image Image;
        public Canvas Canvas;
    }
}
