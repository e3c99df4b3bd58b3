using System;

/// <summary>
/// Counts what a packet writes; PacketSize is the whole frame, the 2 length bytes included.
/// </summary>
public class PacketSizeCalculator : NetOutputStream
{
    private int _bodySize;

    public int PacketSize => 2 + _bodySize;

    public override void WriteC(byte value)
    {
        _bodySize++;
    }

    protected override void WriteBytes(ReadOnlySpan<byte> bytes)
    {
        _bodySize += bytes.Length;
    }
}
