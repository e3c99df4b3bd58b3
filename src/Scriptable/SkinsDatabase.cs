/*
 * Asset holding all player and mass skin items plus a sprite field. GetSpriteOrNull lazily maps
 * MassSkin values to their world sprites. OnValidate keeps each player skin's Name equal to the
 * enum name of its skin.
 */
using System.Collections.Generic;
using Battle.Skins;
using UnityEngine;
namespace Scriptable
{
    [CreateAssetMenu(menuName = "Skins Database")]
    public class SkinsDatabase : ScriptableObject
    {
        [SerializeField] private PlayerSkinItem[] _playerSkins;
        [SerializeField] private MassSkinItem[] _massSkins;
        [SerializeField] private Sprite _virusSprite;

        private readonly Dictionary<int, Sprite> _massSpritesCache = new Dictionary<int, Sprite>();

        public Sprite GetSpriteOrNull(MassSkin skin)
        {
            // The cache is filled on the first call that finds it empty. A duplicate skin makes
            // Add throw, and an empty _massSkins array leaves the cache empty, so the scan repeats
            // on every call.
            if (_massSpritesCache.Count == 0)
            {
                foreach (var massSkinItem in _massSkins) _massSpritesCache.Add((int) massSkinItem.Skin, massSkinItem.WorldSprite);
            }
            // Null is passed as the fallback for skins with no item.
            return _massSpritesCache.GetOrDefault((int)skin, null);
        }
        
        /// <summary>
        /// Unity calls OnValidate in the editor when the asset loads or a value changes in the
        /// inspector.
        /// </summary>
        private void OnValidate()
        {
            for (int i = 0; i < _playerSkins.Length; i++)
            {
                PlayerSkinItem skin = _playerSkins[i];
                skin.Name = skin.Skin.ToString();
            }
        }

    }
}
