/*
 * Stream cipher for packets. Each byte is XORed with one of eight key bytes and with the previous
 * ciphertext byte. After each packet, a 32-bit counter kept in four key bytes grows by the packet
 * length, so both sides must process the same packets in the same order. The send and receive keys
 * change independently.
 */
using System;
using System.Text;

public class GameCrypt : ServerCrypt {
    private bool doCode = false;
    private byte[] key_rec;
    private byte[] key_send;

    public byte[] ReceiveKey {
        set { key_rec = value; }
    }

    public byte[] SendKey {
        set { key_send = value; }
    }

    /// <summary>
    /// Copies the key into two separate arrays so that each direction advances on its own, then
    /// turns coding on. Until this runs, data passes through unchanged. The key must hold at least
    /// eight bytes.
    /// </summary>
    public void setKey(byte[] key) {
        this.key_send = new byte[key.Length];
        this.key_rec = new byte[key.Length];
        Array.Copy(key, 0, key_rec, 0, key.Length);
        Array.Copy(key, 0, key_send, 0, key.Length);
        doCode = true;
    }

    public override void encode(byte[] data, int from_offset) {
        if (!doCode || key_send == null) return;
        int temp = 0;
        int stepKey = 0;
        for (int i = from_offset; i < data.Length; i++) {
            int temp2 = data[i] & 0xff;
            // The send side walks the key from byte 7 down to byte 0 and chains on the byte it
            // just wrote.
            data[i] = (byte) (temp2 ^ (key_send[7 - (stepKey++ & 7)] & 0xff) ^ temp);
            temp = data[i];
        }

        // Counter bytes are read from low to high at positions 3, 1, 2, 0 and written back to
        // positions 0, 1, 2, 3. Example: a 10-byte buffer encoded from offset 2 adds 8.
        long oldKey = key_send[3] & 0xFF;
        oldKey |= (long) key_send[1] << 8 & 0xFF00;
        oldKey |= (long) key_send[2] << 16 & 0xFF0000;
        oldKey |= (long) key_send[0] << 24 & 0xFF000000;

        oldKey += data.Length - from_offset;
        key_send[0] = (byte) (oldKey & 0xFF);
        key_send[1] = (byte) ((oldKey >> 8) & 0xFF);
        key_send[2] = (byte) ((oldKey >> 16) & 0xFF);
        key_send[3] = (byte) ((oldKey >> 24) & 0xFF);
    }

    public override void decode(byte[] data, int length) {
        if (rawLogStream != null) WriteRawLog(data, length, "encoded data");
        if (!doCode || key_rec == null) return;
        int temp = 0;
        int stepKey = 0;
        for (int i = 0; i < length; i++) {
            int temp2 = data[i] & 0xff;
            // Chains on the incoming ciphertext byte, saved before it is overwritten, which
            // matches the sender's chaining.
            data[i] = (byte) (temp2 ^ (key_rec[stepKey++ & 7] & 0xff) ^ temp);
            temp = temp2;
        }

        long oldKey = key_rec[3] & 0xFF;
        oldKey |= (long) key_rec[2] << 8 & 0xFF00;
        oldKey |= (long) key_rec[1] << 16 & 0xFF0000;
        oldKey |= (long) key_rec[0] << 24 & 0xFF000000;
        oldKey += length;
        key_rec[2] = (byte) (oldKey & 0xFF);
        key_rec[1] = (byte) ((oldKey >> 8) & 0xFF);
        key_rec[0] = (byte) ((oldKey >> 16) & 0xFF);
        key_rec[3] = (byte) ((oldKey >> 24) & 0xFF);

        if (rawLogStream != null) WriteRawLog(data, length, "decoded data");
    }

    public void WriteRawLog(byte[] msgBuffer, int packetSize, string prefix) {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < packetSize; i++) {
            sb.Append(msgBuffer[i].ToString("X2"));
        }

        rawLogStream.WriteLine(" size:" + packetSize + " " + prefix + ":" + sb);
        rawLogStream.Flush();
    }
}
