/*
 * Serializes a purchase request: WriteC 1 and 5 open the packet, followed by the good type, then
 * for Skin, Smile and Boost the chosen item's value with WriteD. Other good types, made through
 * the GoodType constructor, send the type alone.
 */
using Battle.Skins;

public class RequestBuy : INetOutPacket
{
    private GoodType action;
    private BoostType boostType;
    private PlayerSkin skin;
    private MassSkin massSkin;

    public RequestBuy(PlayerSkin skin)
    {
        action = GoodType.Skin;
        this.skin = skin;
    }
    
    /// <summary>
    /// A MassSkin purchase is sent with GoodType.Smile.
    /// </summary>
    public RequestBuy(MassSkin skin)
    {
        action = GoodType.Smile;
        this.massSkin = skin;
    }
    
    public RequestBuy(BoostType boost)
    {
        action = GoodType.Boost;
        this.boostType = boost;
    }
    
    public RequestBuy(GoodType action)
    {
        this.action = action;
    }

    public void Write(NetOutputStream stream)
    {
        stream.WriteC(1);
        stream.WriteC(5);
        stream.WriteC((byte)action);
        switch (action)
        {
            case GoodType.Skin:
                stream.WriteD((int)skin);
                break;
            case GoodType.Smile:
                stream.WriteD((int)massSkin);
                break;
            case GoodType.Boost:
                stream.WriteD((int)boostType);
                break;
        }
    }
}
