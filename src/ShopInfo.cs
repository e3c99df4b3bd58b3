/*
 * Incoming packet that reads one UTF-8 string into json.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ShopInfo : Packet
{
    public string json;

    public override void ReadImpl()
    {
        json = ReadUTF8();
    }
}
