/*
 * Outgoing purchase-sync packet with header bytes 3 and 1, then a platform code and the receipt
 * data for that platform. The constructor only takes the Google path, which sends the order's
 * original JSON and its signature.
 */
using Assets.Scripts.Network;
using UnityEngine.Purchasing;


public class RequestSyncInApp : INetOutPacket
{
    private const short ANDROID = 0;
    private const short IOS3 = 3;
    private GooglePurchase order;
    private string iosJson;
    private short system = ANDROID;

    public RequestSyncInApp(Product purchasedProduct)
    {
        GoodlePurchase(new GooglePurchase(purchasedProduct));
    }

    void IOSPurchase(string tpl)
    {
        system = IOS3;
        iosJson = tpl;
    }

    void GoodlePurchase(GooglePurchase tpl)
    {
        system = ANDROID;
        order = tpl;
    }


    public void Write(NetOutputStream stream) 
    {
        stream.WriteC(3);
        stream.WriteC(1);
        stream.WriteH(system);
        // A code other than the two constants writes only the header and the code.
        if (system == ANDROID)
        {
            stream.WriteUTF8(order.originalJson);
            stream.WriteUTF8(order.signature);
        }
        else if (system == IOS3)
        {
            stream.WriteUTF8(iosJson);
        }
    }
}
