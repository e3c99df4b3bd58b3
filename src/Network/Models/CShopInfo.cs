using Red;
using UniRx;

namespace Network.Models
{
    public class CShopInfo : RContract<CShopInfo>
    {
        protected override void Initialize()
        {
            // Keyed by entry id, so a later entry with the same id replaces the earlier one and
            // notifies Data subscribers.
            InputStream.Subscribe(entry => Data[entry.id] = entry);
        }

        /// <summary>
        /// Output stream for other components
        /// </summary>
        [Output] public ReactiveDictionary<int, ShopEntry> Data = new ReactiveDictionary<int, ShopEntry>();

        /// <summary>
        /// Input stream for network data
        /// </summary>
        [Input("Input stream for network data")]
        public readonly Subject<ShopEntry> InputStream = new Subject<ShopEntry>();
    }
}
