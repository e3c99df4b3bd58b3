/*
 * Holds one player's account state: level, experience, coins, clan membership, skin unlock times,
 * smile counts and timed boosts. The packet constructor turns the server's remaining durations
 * into absolute end seconds by adding the current clock. After that, the boost and show-mass
 * queries only compare against or subtract from the clock. Smile counts can later be lowered by
 * smile-use packets.
 */
using System;
using System.Collections.Generic;
using Battle.Skins;

namespace Network.Models
{
    public class AccountInfo
    {
        public int level;
        public long exp;
        public int clanId, clanPerms;

        public bool haveClan => clanId > 0;

        public bool skinsUnlocked = false;
        public int coins;
        public int videosLeft;
        public int massBoostEndSecond;
        public int unionBoostEndSecond;
        public int showMassEndSecond;
        public int selectedSkin;

        /// <summary>
        /// Keyed by skin enum value; holds the absolute second each skin stays unlocked till, or 0
        /// for skins the packet did not grant.
        /// </summary>
        private readonly Dictionary<int, long> _skins = new Dictionary<int, long>();
        /// <summary>
        /// Keyed by smile enum value; holds the remaining count of each smile.
        /// </summary>
        private readonly Dictionary<int, int> _smiles = new Dictionary<int, int>();

        public AccountInfo()
        {
            // Seeding every enum value with 0 means later ContainsKey checks accept only known
            // ids.
            foreach (PlayerSkin skin in Enum.GetValues(typeof(PlayerSkin)))
            {
                _skins.Add((int) skin, 0);
            }

            foreach (MassSkin smile in Enum.GetValues(typeof(MassSkin)))
            {
                _smiles.Add((int) smile, 0);
            }
        }


        public AccountInfo(MyPlayerInfo packet)
        {
            foreach (PlayerSkin skin in Enum.GetValues(typeof(PlayerSkin)))
            {
                _skins.Add((int) skin, 0);
            }

            foreach (MassSkin smile in Enum.GetValues(typeof(MassSkin)))
            {
                _smiles.Add((int) smile, 0);
            }

            // Packet skin durations are relative; adding this clock reading makes them end times,
            // e.g. 3600 left at second 50000 gives 53600.
            int gmtInSec = SettingsManager.GetGMTInSec();

            level = packet.level;
            exp = packet.exp;
            coins = packet.coins;
            skinsUnlocked = packet.skinsUnlocked;

            foreach (int smile in packet.smiles.Keys)
            {
                MassSkin enumSmile = (MassSkin) smile;
                // Default and ids outside the enum are skipped, so the Default entry stays 0 and
                // unknown ids never add keys.
                if (enumSmile == MassSkin.Default || !_smiles.ContainsKey((int) enumSmile)) continue;
                _smiles[(int) enumSmile] = packet.smiles[smile];
            }

            foreach (int skin in packet.skins.Keys)
            {
                PlayerSkin enumSkin = (PlayerSkin) skin;
                if (enumSkin == PlayerSkin.Default || !_skins.ContainsKey(skin)) continue;
                _skins[skin] = gmtInSec + packet.skins[skin];
            }

            videosLeft = packet.videosLeft;
            // Boost and show-mass durations get the same relative-to-absolute conversion, each
            // with its own clock reading.
            massBoostEndSecond = (int) TimeUtils.GetGMTInSec() + packet.massBoostLeft;
            unionBoostEndSecond = (int) TimeUtils.GetGMTInSec() + packet.unionBoostLeft;
            selectedSkin = packet.selectedSkin;
            showMassEndSecond = (int) TimeUtils.GetGMTInSec() + packet.showMassLeft;
            clanId = packet.clanId;
            clanPerms = packet.clanPerms;
        }

        public int GetSmileCount(MassSkin smile)
        {
            // The Default smile always reports a count of 1, whatever is stored.
            if (smile == MassSkin.Default) return 1;
            return _smiles.GetOrDefault((int) smile);
        }
        public long GetSkinUnlockedTill(PlayerSkin skin)
        {
            return _skins.GetOrDefault((int) skin);
        }

        public void RefreshWithPacket(SmileUsed packet)
        {
            MassSkin smile = (MassSkin) packet.smileId;
            if (smile == MassSkin.Default || !_smiles.ContainsKey((int) smile)) return;
            // Math.Min lets a packet only lower a count: with 5 stored, smileLeft 3 gives 3, but
            // smileLeft 7 leaves 5.
            _smiles[(int) smile] = Math.Min(_smiles[(int) smile], packet.smileLeft);
        }

        public bool isMassBoost()
        {
            return TimeUtils.GetGMTInSec() < massBoostEndSecond;
        }

        public bool isShowMass()
        {
            return (int) TimeUtils.GetGMTInSec() < showMassEndSecond;
        }

        public int GetShowMassSecondsLeft()
        {
            // Clamped at zero after expiry, e.g. end 1000 at time 1010 returns 0 rather than -10.
            return Math.Max(0, showMassEndSecond - (int) TimeUtils.GetGMTInSec());
        }

        public int GetMassBoostSecondsLeft()
        {
            return Math.Max(0, massBoostEndSecond - (int) TimeUtils.GetGMTInSec());
        }

        public bool isUnionBoost()
        {
            return TimeUtils.GetGMTInSec() < unionBoostEndSecond;
        }

        public int GetUnionBoostSecondsLeft()
        {
            return Math.Max(0, unionBoostEndSecond - (int) TimeUtils.GetGMTInSec());
        }

        public void ResetClan()
        {
            // Zeroing clanId makes haveClan false.
            clanId = 0;
            clanPerms = 0;
        }
    }
}
