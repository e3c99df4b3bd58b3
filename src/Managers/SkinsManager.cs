/*
 * Backs the CSkinsManager contract. Awake registers it, subscribes to its account-data, selection
 * and unlock-all commands, and seeds a locked entry per PlayerSkin value, while Start fills a
 * static asset cache for the static lookups. Each account update recomputes every skin's lock
 * state and picks Current. Selecting a locked skin goes through a video ad, a local 8-hour unlock
 * and a buy request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Battle.Skins;
using Red;
using UnityEngine;
using UnityEngine.Analytics;
using UniRx;

namespace Managers
{
    public class SkinsManager : MonoBehaviour
    {
        /// <summary>
        /// Static and keyed by the PlayerSkin value as int, so assets loaded in Start serve
        /// GetSkinResource and GetTexture for every caller.
        /// </summary>
        private static readonly Dictionary<int, Scriptable.PlayerSkinItem> CachedResources =
            new Dictionary<int, Scriptable.PlayerSkinItem>();

        private CSkinsManager _contract;

        private void Awake()
        {
            Bind();
            Initialize();
        }

        private void Start()
        {
            var list = Resources.LoadAll<Scriptable.PlayerSkinItem>("Databases/PlayerSkins");
            foreach (var item in list)
            {
                CachedResources[(int) item.Skin] = item;
            }
        }

        /// <summary>
        /// Creats and registers reactive contract and binds it to code. Should be called only once at Awake()
        /// </summary>
        private void Bind()
        {
            _contract = this.GetOrCreate<CSkinsManager>("");
            App.Common.Register(_contract);
            _contract.DataReceivedCommand.Subscribe(UpdateAccountInfo);
            _contract.Select.Subscribe(SelectSkin);
            _contract.UnlockAllSkinsCommand.Subscribe(_ => UnlockAllSkins());
        }

        /// <summary>
        /// Initializes data with defaults. Should be called only once at Awake(), called 
        /// after Bind and before Start
        /// </summary>
        private void Initialize()
        {
            var values = (PlayerSkin[]) Enum.GetValues(typeof(PlayerSkin));

            foreach (var id in values)
            {
                // Skips ids already present, so enum members sharing a value don't make Add throw.
                if (_contract.Skins.ContainsKey((int) id))
                    continue;

                _contract.Skins.Add((int) id, new SkinInfo
                {
                    Skin = id,
                    IsUnlimited = false,
                    UnlockedTill = 0,
                    LockPercent = 1f
                });
            }
        }

        private void UpdateAccountInfo(Network.Models.AccountInfo ai)
        {
            var gmtSec = SettingsManager.GetGMTInSec();

            foreach (var item in _contract.Skins.Values.ToArray())
            {

                var id = (int) item.Skin;
                var skinInfo = item;

                // Default, or every skin when the account has all skins unlocked, is marked
                // unlimited and keeps its stored UnlockedTill and LockPercent.
                if (ai.skinsUnlocked || item.Skin == PlayerSkin.Default)
                {
                    skinInfo.IsUnlimited = true;
                    _contract.Skins[id] = skinInfo;
                    continue;
                }

                skinInfo.IsUnlimited = false;
                skinInfo.UnlockedTill = ai.GetSkinUnlockedTill(item.Skin);
                if (skinInfo.UnlockedTill <= gmtSec) skinInfo.LockPercent = 1;
                else
                {
                    var diff = skinInfo.UnlockedTill - gmtSec;
                    const int unlockTime = 60 * 60 * 8; // sec in 8 hours
                    // LockPercent rises over an 8-hour window from 0 just after unlocking to 1 at
                    // expiry. With 2 hours left, (28800 - 7200) / 28800 = 0.75; with more than 8
                    // hours left the rate goes negative and clamps to 0.
                    var unlockRate = (unlockTime - diff) / (float) unlockTime;

                    unlockRate = Mathf.Clamp01(unlockRate);
                    skinInfo.LockPercent = unlockRate;
                }

                _contract.Skins[id] = skinInfo;
            }

            // Falls back to the entry keyed 0 when the selected id is unknown or, for any skin but
            // Default, not available.
            var find = _contract.Skins.ContainsKey(ai.selectedSkin) ? _contract.Skins[ai.selectedSkin] : _contract.Skins[0];
            if (find.Skin != PlayerSkin.Default && !find.IsAvailable) find = _contract.Skins[0];

            _contract.Current.Value = find.Skin;
        }

        private void SelectSkin(PlayerSkin skin)
        {
            // Indexes Skins directly, so a skin with no entry throws; Initialize seeds one entry
            // per enum value.
            var item = _contract.Skins[(int) skin];

            if (item.IsAvailable)
            {
                _contract.Current.Value = skin;
                return;
            }

            VideoAdsManager.ShowAds(success =>
            {
                if (!success) return;

                // On a successful ad the skin is unlocked locally for 8 hours with LockPercent 0
                // before the server is told.
                item.UnlockedTill = SettingsManager.GetGMTInSec() + (int) TimeSpan.FromHours(8).TotalSeconds;
                item.LockPercent = 0;
                _contract.Skins[(int) skin] = item;

                var request = new RequestBuy(skin);

                // Offline, the request is queued through ScheduleOnConnect and Current is left as
                // is. Online, Current switches only on the next DataReceivedLateCommand, which
                // CSkinsManager fires after DataReceivedCommand, so it overrides the pick
                // UpdateAccountInfo makes from the same update.
                if (!NetworkManager.ConnectedAndAuthed())
                {
                    Debug.Log("Not connected!!");
                    GameBoard.Instance.ScheduleOnConnect(request);
                }
                else
                {
                    NetworkManager.Instance.SendPacket(request);
                    _contract.DataReceivedLateCommand.First().Subscribe(_ => _contract.Current.Value = skin);
                }

                Analytics.Transaction("Skin_" + skin.ToString(), 0.01M, "USD");
                Analytics.CustomEvent("unlockSkin", new Dictionary<string, object> {{"skinName", skin.ToString()}});
            });
        }

        private void UnlockAllSkins()
        {
            PurchaseManager.Instance.BuyUnlimitedSkins(success =>
            {
                if (success == PurchaseManager.PurchaseResult.Success)
                {
                    _contract.IsUnlimitedSkins.Value = true;
                }
            });
        }

        public static Scriptable.PlayerSkinItem GetSkinResource(PlayerSkin skin)
        {
            return CachedResources.ContainsKey((int) skin) ? CachedResources[(int) skin] : CachedResources[0];
        }

        public static Texture2D GetTexture(PlayerSkinData skin)
        {
            var item = GetSkinResource(skin.Skin);
            return item.WorldSprite(skin.MaterialId);
        }

        public static Color GetNickColor(int skinId)
        {
            return Color.white;
        }
    }
}
