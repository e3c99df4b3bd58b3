/*
 * Declares encode and decode over byte arrays for concrete ciphers, plus a settable StreamWriter
 * for raw logging.
 */
using System.IO;

public abstract class ServerCrypt
{
    protected StreamWriter rawLogStream;
    public abstract void encode(byte[] data, int from_offset);
    public abstract void decode(byte[] data, int length);

    public StreamWriter RawLogStream
    {
        get => rawLogStream;
        set => rawLogStream = value;
    }
}
