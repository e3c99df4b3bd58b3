/// <summary>
/// ShopInfo's goodTypeId; sent as a byte by RequestBuy.
/// </summary>
public enum GoodType
{
    Skin = 0,
    Smile = 1,
    Boost = 2,
    Coins = 3,
    CoinsVideo = 4
}

/// <summary>
/// (int) is the shop goodId and RequestBuy's id.
/// </summary>
public enum BoostType
{
    Mass = 0,
    Union = 1,
    ShowMass = 2
}

/// <summary>
/// (int) is the shop goodId of a coins pack.
/// </summary>
public enum CoinsShopType
{
    SMALL_PACK = 0,
    MEDIUM_PACK = 1
}
