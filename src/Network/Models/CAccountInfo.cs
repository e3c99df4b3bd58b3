/*
 * Publishes the current account reactively and derives coin, clan id and clan membership streams
 * from it, each emitting only on change.
 */
using Red;
using UniRx;

namespace Network.Models
{
    public class CAccountInfo : RContract<CAccountInfo>
    {
        public readonly ReactiveProperty<AccountInfo> Data = new ReactiveProperty<AccountInfo>(new AccountInfo());

        public IReadOnlyReactiveProperty<int> Coins;

        public IReadOnlyReactiveProperty<int> ClanId;

        public IReadOnlyReactiveProperty<bool> HaveClan;

        /// <summary>
        /// Coins, ClanId and HaveClan stay null until this runs. Null Data values are filtered out
        /// before any projection.
        /// </summary>
        protected override void Initialize()
        {
            var data = Data
                .Where(d => d != null);
            Coins = data
                .Select(d => d.coins)
                .DistinctUntilChanged()
                .ToReactiveProperty();
            ClanId = data
                .Select(d => d.clanId)
                .DistinctUntilChanged()
                .ToReactiveProperty(0);
            // Built from ClanId, so it emits only when the id crosses zero.
            HaveClan = ClanId
                .Select(c => c > 0)
                .DistinctUntilChanged()
                .ToReactiveProperty(false);
        }
    }
}
