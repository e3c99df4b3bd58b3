/*
 * Pairs a player skin with a material id and a color: TextureColor applies the color only to the
 * default skin and gives white for any other, while RealColor returns it unchanged.
 */
using Battle.Skins;
using UnityEngine;

namespace Battle.Skins
{
    public class PlayerSkinData : SkinData
    {
        public readonly PlayerSkin Skin;
        public readonly int MaterialId;

        private readonly Color _color;

        public Color32 TextureColor => Skin == PlayerSkin.Default ? _color : Color.white;
        public Color32 RealColor => _color;

        public PlayerSkinData(PlayerSkin skin, int mat, Color color)
        {
            Skin = skin;
            MaterialId = mat;

            _color = color;
        }
    }
}
