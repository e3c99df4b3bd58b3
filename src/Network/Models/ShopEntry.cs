namespace Network.Models
{
    /// <summary>
    /// One good of ShopInfo; id = goodTypeId * 1000 + goodId.
    /// </summary>
    public class ShopEntry
    {
        public int id;
        public GoodType goodType;
        public int goodId;
        public int price;
        public int amount;
        public int time;
        public int percent;
    }
}
