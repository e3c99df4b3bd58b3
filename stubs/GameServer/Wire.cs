// Game-server stand-in: the wire format (frames, little-endian primitives, u16-counted strings) and the opcodes.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace GameServer
{
    // Opcodes written as their two bytes: 0x0201 is group 02, id 01.
    public static partial class Op
    {
        // Client -> server
        public const int AuthLogin = 0x0001;
        public const int Ping = 0x0170;

        // Server -> client
        public const int Key = 0x0000;
        public const int AuthLoginResult = 0x0002;
        public const int MyPlayerInfo = 0x0103;
        public const int ShopInfo = 0x0107;
        public const int Pong = 0x0171;
        public const int RoomJoined = 0x0201;
        public const int PlayerDisconnected = 0x0203;
        public const int PlayerConnected = 0x0204;
        public const int SpawnObjects = 0x0205;
        public const int RoomJoinEnd = 0x0206;
        public const int RemoveObject = 0x020C;
        public const int SendMessage = 0x020E;
        public const int GameAccountInfo = 0x040A;

        public static string Name(int op)
        {
            return (op >> 8).ToString("X2") + " " + (op & 0xFF).ToString("X2");
        }
    }

    // Builds one frame: [u16 length LE, counts itself][group][id][payload].
    public class WireWriter
    {
        private readonly MemoryStream _data = new MemoryStream();

        public WireWriter(int op)
        {
            _data.WriteByte(0);
            _data.WriteByte(0);
            _data.WriteByte((byte) (op >> 8));
            _data.WriteByte((byte) op);
        }

        public WireWriter C(int value)
        {
            _data.WriteByte((byte) value);
            return this;
        }

        public WireWriter H(int value)
        {
            Span<byte> bytes = stackalloc byte[2];
            BinaryPrimitives.WriteInt16LittleEndian(bytes, (short) value);
            _data.Write(bytes);
            return this;
        }

        public WireWriter D(int value)
        {
            Span<byte> bytes = stackalloc byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(bytes, value);
            _data.Write(bytes);
            return this;
        }

        public WireWriter Q(long value)
        {
            Span<byte> bytes = stackalloc byte[8];
            BinaryPrimitives.WriteInt64LittleEndian(bytes, value);
            _data.Write(bytes);
            return this;
        }

        public WireWriter F(float value)
        {
            Span<byte> bytes = stackalloc byte[4];
            BinaryPrimitives.WriteSingleLittleEndian(bytes, value);
            _data.Write(bytes);
            return this;
        }

        public WireWriter HF(float value)
        {
            Span<byte> bytes = stackalloc byte[2];
            BinaryPrimitives.WriteHalfLittleEndian(bytes, (Half) value);
            _data.Write(bytes);
            return this;
        }

        public WireWriter Col(byte r, byte g, byte b)
        {
            return C(r).C(g).C(b);
        }

        public WireWriter U(string value)
        {
            return Str(value, Encoding.UTF8);
        }

        public WireWriter A(string value)
        {
            return Str(value, Encoding.ASCII);
        }

        private WireWriter Str(string value, Encoding encoding)
        {
            var bytes = string.IsNullOrEmpty(value) ? Array.Empty<byte>() : encoding.GetBytes(value);
            var length = Math.Min(bytes.Length, ushort.MaxValue);
            H(length);
            _data.Write(bytes, 0, length);
            return this;
        }

        public int Length
        {
            get { return (int) _data.Length; }
        }

        public byte[] ToFrame()
        {
            var frame = _data.ToArray();
            if (frame.Length > ushort.MaxValue)
                throw new InvalidOperationException("Frame too long: " + frame.Length);
            BinaryPrimitives.WriteUInt16LittleEndian(frame, (ushort) frame.Length);
            return frame;
        }
    }

    // Reads the payload of one inbound frame (the body after the length, from past group and id).
    public class WireReader
    {
        private readonly byte[] _body;
        private int _position;

        public WireReader(byte[] body)
        {
            _body = body;
            Op = body[0] << 8 | body[1];
            _position = 2;
        }

        public int Op { get; }

        public byte C()
        {
            Require(1);
            return _body[_position++];
        }

        public short H()
        {
            Require(2);
            var value = BinaryPrimitives.ReadInt16LittleEndian(_body.AsSpan(_position));
            _position += 2;
            return value;
        }

        public int D()
        {
            Require(4);
            var value = BinaryPrimitives.ReadInt32LittleEndian(_body.AsSpan(_position));
            _position += 4;
            return value;
        }

        public long Q()
        {
            Require(8);
            var value = BinaryPrimitives.ReadInt64LittleEndian(_body.AsSpan(_position));
            _position += 8;
            return value;
        }

        public float F()
        {
            Require(4);
            var value = BinaryPrimitives.ReadSingleLittleEndian(_body.AsSpan(_position));
            _position += 4;
            return value;
        }

        public string U()
        {
            return Str(Encoding.UTF8);
        }

        public string A()
        {
            return Str(Encoding.ASCII);
        }

        private string Str(Encoding encoding)
        {
            var length = (ushort) H();
            Require(length);
            var value = encoding.GetString(_body, _position, length);
            _position += length;
            return value;
        }

        private void Require(int count)
        {
            if (_position + count > _body.Length)
                throw new InvalidDataException("Packet " + GameServer.Op.Name(Op) + " is too short");
        }
    }

    public static class FrameIO
    {
        // Reads one frame and returns its body (group, id, payload); null when the peer closed the stream.
        public static byte[] ReadBody(Stream stream)
        {
            var header = new byte[2];
            if (stream.ReadAtLeast(header, 2, false) < 2)
                return null;
            int length = BinaryPrimitives.ReadUInt16LittleEndian(header);
            if (length < 4)
                throw new InvalidDataException("Bad frame length " + length);
            var body = new byte[length - 2];
            stream.ReadExactly(body);
            return body;
        }
    }
}
