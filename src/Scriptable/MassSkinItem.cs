/*
 * Asset pairing a MassSkin value with its UI and world sprites, exposed read-only; SkinsDatabase
 * indexes these by skin.
 */
using Battle.Skins;
using UnityEngine;
namespace Scriptable
{
    [CreateAssetMenu(menuName = "Mass Skin")]
    public class MassSkinItem : ScriptableObject
    {
        [SerializeField] private MassSkin _skin;
        [SerializeField] private Sprite _uiSprite;
        [SerializeField] private Sprite _worldSprite;
        

        public MassSkin Skin => _skin;
        public Sprite UISprite => _uiSprite;
        public Sprite WorldSprite => _worldSprite;
    }
}
