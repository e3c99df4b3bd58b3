/*
 * Serializes a clan edit request into the outgoing network stream.
 */
using UnityEngine;

public class RequestEditClan : INetOutPacket
{
  public const int FIELD_DESC = 1;

  private string newDesc;
  private int    field;

  public RequestEditClan(int field, string desc)
  {
    newDesc      = desc;
    this.field = field;
  }

  /// <summary>
  /// The order is two fixed header bytes, then the field id truncated to a byte, then the new text
  /// in UTF-8.
  /// </summary>
  public void Write(NetOutputStream stream)
  {
    stream.WriteC(5);
    stream.WriteC(12);
    stream.WriteC((byte)field);
    stream.WriteUTF8(newDesc);
  }
}
