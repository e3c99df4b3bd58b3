/*
 * Asset describing one player skin: its PlayerSkin id, a tint colour, a UI sprite and a set of
 * world textures indexed by material id. For the Default skin, GetWorldColor ignores the tint and
 * picks a random colour from a fixed palette on every call. Odin attributes mark the sprite and
 * textures as required and run ValidateUISprite in the inspector.
 */
using System;
using Battle.Skins;
using Sirenix.OdinInspector;
using UnityEngine;
namespace Scriptable
{
    [CreateAssetMenu(menuName = "Skin")]
    public class PlayerSkinItem : ScriptableObject
    {
        /// <summary>
        /// Shared palette of 11 opaque colours, used only for the Default skin.
        /// </summary>
        private static Color32[] _defaultColors = new Color32[]
        {
            new Color32(0xff,0x73,0x73,0xff), // ff7373
            new Color32(0xff,0xc2,0x73,0xff), // ffc273
            new Color32(0xfa,0xff,0x73,0xff), // faff73
            new Color32(0xa1,0xff,0x73,0xff), // a1ff73
            new Color32(0x73,0xff,0xa4,0xff), // 73ffa4
            new Color32(0x73,0xff,0xf0,0xff), // 73fff0
            new Color32(0x73,0xc2,0xff,0xff), // 73c2ff
            new Color32(0x73,0x80,0xff,0xff), // 7380ff
            new Color32(0xae,0x73,0xff,0xff), // ae73ff
            new Color32(0xfa,0x73,0xff,0xff), // fa73ff
            new Color32(0xff,0x73,0xa8,0xff)  // ff73a8
        };

        [HideInInspector]
        public string Name;
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private PlayerSkin _skin;
        [Required, ValidateInput(nameof(ValidateUISprite)), InlineEditor(InlineEditorModes.SmallPreview, PreviewHeight = 128, Expanded = true)] [SerializeField] private Sprite _uiSprite;
        [Required, InlineEditor(InlineEditorModes.SmallPreview, PreviewHeight = 128, Expanded = true)] [SerializeField] private Texture2D[] _textures;


        public PlayerSkin Skin => _skin;
        public Color Color => _color;
        public Texture2D[] WorldSprites => _textures;
        public Sprite UISprite => _uiSprite;

        /// <summary>
        /// An id past the last index falls back to the first texture: with 3 textures, id 5 returns
        /// _textures[0].
        /// </summary>
        public Texture2D WorldSprite(int matId)
        {
            return _textures.Length > matId  ? _textures[matId] : _textures[0];
        }

        public Color32 GetWorldColor()
        {
            // Color converts implicitly to Color32. Unity's integer Random.Range excludes its
            // upper bound, so every one of the 11 palette indices can be picked.
            return _skin != PlayerSkin.Default ? _color : _defaultColors[UnityEngine.Random.Range(0, _defaultColors.Length)];
        }

        public Texture2D GetRandomWorldSprite()
        {
            return _textures[UnityEngine.Random.Range(0, _textures.Length)];
        }

        /// <summary>
        /// Returns an id from 0 to Length-1, which is valid for WorldSprite.
        /// </summary>
        public int GetRandomMaterialId()
        {
            return UnityEngine.Random.Range(0, _textures.Length);
        }

        /// <summary>
        /// Checks the field rather than the sprite argument, and only the texture height, so a
        /// texture 128 high passes whatever its width.
        /// </summary>
        private bool ValidateUISprite(Sprite sprite, ref string message)
        {
            if (_uiSprite == null)
            {
                message = "UISprite must be set";
                return false;
            }

            if (_uiSprite.texture.height != 128)
            {
                message = "UISprite size must be 128x128";
                return false;
            }
            return true;
        }

    }
}
