using UnityEngine;

namespace Attributes
{
    /// <summary>
    /// Marks an int field as a sorting layer id, for the inspector to offer a layer picker.
    /// </summary>
    public class SortingLayerAttribute : PropertyAttribute
    {
    }
}
