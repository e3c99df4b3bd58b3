using System;

/// <summary>
/// Fills a frame of a known size: writing starts at index 2, the socket puts the LE length in bytes 0-1.
/// </summary>
public class ByteArrayOutputStream : NetOutputStream
{
    private readonly byte[] _data;
    private int _position = 2;

    public ByteArrayOutputStream(int size)
    {
        _data = new byte[size];
    }

    public byte[] GetData()
    {
        return _data;
    }

    public override void WriteC(byte value)
    {
        _data[_position++] = value;
    }

    protected override void WriteBytes(ReadOnlySpan<byte> bytes)
    {
        bytes.CopyTo(_data.AsSpan(_position));
        _position += bytes.Length;
    }
}
