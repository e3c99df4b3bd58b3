/*
 * Encrypts and decrypts login traffic in place with a chained XOR over separate 8-byte send and
 * receive keys. Each key starts as a copy of the static key and can be replaced through its
 * setter. After every call, four bytes of the key used are rebuilt as a counter increased by the
 * number of bytes handled, so the key changes with each packet and both ends must process the same
 * byte counts in the same order. When the inherited rawLogStream is set, decode logs its input and
 * output as hex.
 */
using System;
using System.Text;

public class LoginCrypt : ServerCrypt
{
    public static byte[] LOGIN_SERVER_ENCYPTION_KEY = {0,0,0,0,0,0,0,0};

    private byte[] key_rec;
    private byte[] key_send;

    public byte[] ReceiveKey
    {
        set { key_rec = value; }
    }

    public byte[] SendKey
    {
        set { key_send = value; }
    }

    public LoginCrypt()
    {
        key_send = new byte[LOGIN_SERVER_ENCYPTION_KEY.Length];
        key_rec = new byte[LOGIN_SERVER_ENCYPTION_KEY.Length];
        Array.Copy(LOGIN_SERVER_ENCYPTION_KEY, 0, key_rec, 0, LOGIN_SERVER_ENCYPTION_KEY.Length);
        Array.Copy(LOGIN_SERVER_ENCYPTION_KEY, 0, key_send, 0, LOGIN_SERVER_ENCYPTION_KEY.Length);
    }

    public override void encode(byte[] data, int from_offset)
    {
        if (key_send == null) return;
        int temp = 0;
        int keyIndex = 0;
        for (int i = from_offset; i < data.Length; i++)
        {
            int temp2 = data[i] & 0xFF;
            // & binds tighter than ^, so this is the input byte XOR the key byte XOR the previous
            // output byte; key bytes are taken in reverse, 7 down to 0, then repeating.
            data[i] = (byte) (temp2^key_send[7 - (keyIndex++ & 7)] & 0xFF ^ temp);
            temp = data[i];
        }
        // Packs key bytes 3, 1, 2 and 0 into bits 0 to 7, 8 to 15, 16 to 23 and 24 to 31, adds the
        // number of bytes encoded, and stores the sum from low to high into key bytes 0, 1, 2 and
        // 3; bytes 4 to 7 never change.
        long old = key_send[3] & 0xff;
        old |= key_send[1] << 8 & 0xff00;
        old |= key_send[2] << 0x10 & 0xff0000;
        old |= key_send[0] << 0x18 & 0xff000000;
        old = old + (data.Length - from_offset);
        key_send[0] = (byte) (old & 0xFF);
        key_send[1] = (byte) (old >> 8 & 0xFF);
        key_send[2] = (byte) (old >> 16 & 0xFF);
        key_send[3] = (byte) (old >> 24 & 0xFF);
    }

    public override void decode(byte[] data, int length)
    {
        if (rawLogStream != null) WriteRawLog(data, length, "encoded data");
        // With no key, data is left untouched and the counter does not move.
        if (key_rec == null)
            return;
        int temp = 0;
        int keyIndex = 0;
        for (int i = 0; i < length; i++)
        {
            int temp2 = data[i] & 0xFF;
            // Key bytes are taken forward, 0 to 7, and the chained byte is the previous input byte
            // rather than the previous output.
            data[i] = (byte) (temp2 ^ key_rec[keyIndex++ & 7] & 0xFF ^ temp);
            temp = temp2;
        }
            // Packs key bytes 3, 2, 1 and 0 from low to high, adds length, then writes the low
            // byte to key byte 2, the next two to bytes 1 and 0, and the top byte to byte 3.
            long old = key_rec[3] & 0xff;
            old |= key_rec[2] << 8 & 0xff00;
            old |= key_rec[1] << 0x10 & 0xff0000;
            old |= key_rec[0] << 0x18 & 0xff000000;
            old = old + length;
            key_rec[2] = (byte) (old & 0xFF);
            key_rec[1] = (byte) (old >> 8 & 0xFF);
            key_rec[0] = (byte) (old >> 16 & 0xFF);
            key_rec[3] = (byte) (old >> 24 & 0xFF);
        if (rawLogStream != null) WriteRawLog(data, length, "decoded data");
    }

    /// <summary>
    /// Writes one line per call with the size, the label and each byte as two upper-case hex
    /// digits, flushing so each line reaches the stream at once.
    /// </summary>
    public void WriteRawLog(byte[] msgBuffer, int packetSize, string prefix)
    {
        StringBuilder strbuff = new StringBuilder();
        for (int i = 0; i < packetSize; i++)
            strbuff.Append(msgBuffer[i].ToString("X2"));
        rawLogStream.WriteLine(" size:" + packetSize + " " + prefix + ":" + strbuff);
        rawLogStream.Flush();
    }
}
