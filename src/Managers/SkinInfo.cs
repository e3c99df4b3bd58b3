/*
 * Skin ownership state: a skin is available when it is unlimited or while UnlockedTill is at least
 * the current GMT seconds.
 */
using Battle.Skins;

namespace Managers
{
    public struct SkinInfo
    {
        public PlayerSkin Skin;
        public bool IsUnlimited;
        public float LockPercent;
        public long UnlockedTill;
        
        public bool IsAvailable => IsUnlimited || (UnlockedTill >= SettingsManager.GetGMTInSec()); 
    }
}
