/*
 * Reads a Unity IAP product receipt into the Google Play fields needed for purchase checks. The
 * receipt JSON is parsed into UnityReceipt, then its Payload string is parsed a second time for
 * the purchase JSON and signature.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets.Scripts.Network
{
  public class GooglePurchase
  {
    public readonly string originalJson;
    public readonly string signature;

    public readonly string orderId;

    public readonly string SKU;

    /// <summary>
    /// The order id and SKU come from the product itself, not from the parsed receipt.
    /// </summary>
    public GooglePurchase(Product product)
    {
      UnityReceipt unityReceipt = JsonUtility.FromJson<UnityReceipt>(product.receipt);
      // Payload holds a JSON document stored as a string, so it needs its own parse after the
      // outer receipt is read.
      PayloadGoogle unityPayload = JsonUtility.FromJson<PayloadGoogle>(unityReceipt.Payload);

      this.originalJson = unityPayload.json;
      this.signature = unityPayload.signature;
      this.orderId = product.transactionID;
      this.SKU = product.definition.storeSpecificId;
    }

    /// <summary>
    /// JsonUtility fills public fields by matching names, so json and signature must match the
    /// payload's keys exactly.
    /// </summary>
    public class PayloadGoogle
    {
      public string json;
      public string signature;
    }
  }

  public class UnityReceipt
  {
    public string Store;
    public string TransactionID;
    public string Payload;
  }
}
