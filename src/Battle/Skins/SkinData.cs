using UnityEngine;

namespace Battle.Skins
{
    /// <summary>
    /// How a cell is tinted: TextureColor multiplies the skin texture, RealColor is the owner's colour.
    /// </summary>
    public interface SkinData
    {
        Color32 TextureColor { get; }
        Color32 RealColor { get; }
    }
}
