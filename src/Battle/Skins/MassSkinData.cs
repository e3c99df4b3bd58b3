/*
 * Pairs a mass skin with a color: TextureColor applies that color only to the default skin and
 * gives white otherwise, and RealColor returns it unchanged.
 */
using Battle.Skins;
using UnityEngine;

namespace Battle.Skins
{
    public class MassSkinData : SkinData
    {
        public readonly MassSkin Skin;

        private readonly Color _color;

        public Color32 TextureColor => Skin == MassSkin.Default ? _color : Color.white;
        public Color32 RealColor => _color;

        public MassSkinData(MassSkin skin, Color color)
        {
            Skin = skin;

            _color = color;
        }
    }
}
