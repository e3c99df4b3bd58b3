// Wire format shared by the client and the game server:
// - frame: [u16 length LE, counts itself][group byte][id byte][payload]; inbound opcode = group | id << 8;
// - integers little-endian: C = u8, H = i16, D = i32, Q = i64; F = float32, V2 = two float32;
//   HF = IEEE half (System.Half), V2H = two halves;
// - U (UTF-8) and A (ASCII) strings: u16 LE byte count, then the bytes; null is written as empty;
// - Col (colour) = 3 bytes r, g, b; alpha is 255 on read.
using System;
using System.Buffers.Binary;
using System.Text;
using UnityEngine;

/// <summary>
/// Inbound packet: the socket calls setData(frame, 2), ReadImpl on its receive thread, setData(null, 0),
/// then Process on the Unity thread.
/// </summary>
public abstract class Packet
{
    private byte[] _buffer;
    private int _position;

    public virtual void ReadImpl()
    {
    }

    public virtual void Process()
    {
    }

    public void setData(byte[] buf, int offset)
    {
        _buffer = buf;
        _position = offset;
    }

    public bool isProcessedByPacket()
    {
        var process = GetType().GetMethod(nameof(Process), Type.EmptyTypes);
        return process != null && process.DeclaringType != typeof(Packet);
    }

    protected byte ReadC()
    {
        Require(1);
        return _buffer[_position++];
    }

    protected short ReadH()
    {
        Require(2);
        var value = BinaryPrimitives.ReadInt16LittleEndian(_buffer.AsSpan(_position, 2));
        _position += 2;
        return value;
    }

    protected int ReadD()
    {
        Require(4);
        var value = BinaryPrimitives.ReadInt32LittleEndian(_buffer.AsSpan(_position, 4));
        _position += 4;
        return value;
    }

    protected long ReadQ()
    {
        Require(8);
        var value = BinaryPrimitives.ReadInt64LittleEndian(_buffer.AsSpan(_position, 8));
        _position += 8;
        return value;
    }

    protected float ReadHFloat()
    {
        Require(2);
        var value = BinaryPrimitives.ReadHalfLittleEndian(_buffer.AsSpan(_position, 2));
        _position += 2;
        return (float) value;
    }

    protected Vector2 ReadVec2Half()
    {
        var x = ReadHFloat();
        var y = ReadHFloat();
        return new Vector2(x, y);
    }

    protected Color32 ReadColor()
    {
        var r = ReadC();
        var g = ReadC();
        var b = ReadC();
        return new Color32(r, g, b, 255);
    }

    protected string ReadUTF8()
    {
        return ReadString(Encoding.UTF8);
    }

    protected string ReadASCII()
    {
        return ReadString(Encoding.ASCII);
    }

    private string ReadString(Encoding encoding)
    {
        var length = (ushort) ReadH();
        if (length == 0)
            return string.Empty;
        Require(length);
        var value = encoding.GetString(_buffer, _position, length);
        _position += length;
        return value;
    }

    private void Require(int count)
    {
        if (_buffer == null)
            throw new InvalidOperationException("Packet has no data to read");
        if (_position + count > _buffer.Length)
            throw new IndexOutOfRangeException("Packet read past the end of its buffer");
    }
}
