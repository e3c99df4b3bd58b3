/*
 * Server reply to a purchase check, read as SKU, order id and result code.
 */
using UnityEngine;

public class SyncInAppResult : Packet
{
    public const int RESULT_SUCCESS = 0;
    public const int RESULT_WRONG_SIGNATURE = 1;

    public string SKU;
    public string orderId;
    public int result;

    public override void ReadImpl()
    {
        SKU = ReadUTF8();
        orderId = ReadUTF8();
        result = ReadD();
    }

    public override void Process()
    {
        // Only 0 counts as success; 1 and any other code are logged and reported as a failed
        // purchase.
        if (result == RESULT_SUCCESS)
            PurchaseManager.Instance.RegisterOnServerReply(orderId, SKU, true);
        else
        {
            Debug.LogError("Server discard our purchase with status: " + result);
            PurchaseManager.Instance.RegisterOnServerReply(orderId, SKU, false);
        }
    }
}
