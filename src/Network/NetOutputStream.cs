using System;
using System.Buffers.Binary;
using System.Text;
using UnityEngine;

/// <summary>
/// Writes the primitives of the wire format (see Packet.cs) through one byte sink.
/// </summary>
public abstract class NetOutputStream
{
    public abstract void WriteC(byte value);

    public void WriteH(short value)
    {
        Span<byte> bytes = stackalloc byte[2];
        BinaryPrimitives.WriteInt16LittleEndian(bytes, value);
        WriteBytes(bytes);
    }

    public void WriteD(int value)
    {
        Span<byte> bytes = stackalloc byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(bytes, value);
        WriteBytes(bytes);
    }

    public void WriteF(float value)
    {
        Span<byte> bytes = stackalloc byte[4];
        BinaryPrimitives.WriteSingleLittleEndian(bytes, value);
        WriteBytes(bytes);
    }

    public void WriteVec2(Vector2 value)
    {
        WriteF(value.x);
        WriteF(value.y);
    }

    public void WriteColor(Color32 value)
    {
        WriteC(value.r);
        WriteC(value.g);
        WriteC(value.b);
    }

    public void WriteUTF8(string value)
    {
        WriteString(value, Encoding.UTF8);
    }

    public void WriteASCII(string value)
    {
        WriteString(value, Encoding.ASCII);
    }

    private void WriteString(string value, Encoding encoding)
    {
        var bytes = string.IsNullOrEmpty(value) ? Array.Empty<byte>() : encoding.GetBytes(value);
        // The count is a u16; a longer string is cut so the count and the bytes stay in step.
        var length = Math.Min(bytes.Length, ushort.MaxValue);
        WriteH((short) (ushort) length);
        WriteBytes(bytes.AsSpan(0, length));
    }

    protected virtual void WriteBytes(ReadOnlySpan<byte> bytes)
    {
        foreach (var b in bytes)
            WriteC(b);
    }
}
