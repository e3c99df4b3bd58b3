using System;

namespace NetCollections
{
    /// <summary>
    /// Byte ring buffer for the TCP receive stream. Not locked: the socket locks it around each use.
    /// </summary>
    public class CircularBuffer
    {
        private readonly byte[] _data;
        private int _head;
        private int _length;

        public CircularBuffer(int capacity)
        {
            _data = new byte[capacity];
        }

        public int Length => _length;

        public void Clear()
        {
            _head = 0;
            _length = 0;
        }

        /// <summary>
        /// Appends count bytes of src from off; throws BufferOverflowException, writing nothing, when
        /// they don't fit.
        /// </summary>
        public void Put(byte[] src, int off, int count)
        {
            if (count > _data.Length - _length)
                throw new BufferOverflowException();

            var tail = (_head + _length) % _data.Length;
            var first = Math.Min(count, _data.Length - tail);
            Buffer.BlockCopy(src, off, _data, tail, first);
            Buffer.BlockCopy(src, off + first, _data, 0, count - first);
            _length += count;
        }

        /// <summary>
        /// The next two bytes as a little-endian ushort, left in the buffer.
        /// </summary>
        public int PeekUShort()
        {
            if (_length < 2)
                throw new InvalidOperationException("CircularBuffer holds fewer than 2 bytes");
            var low = _data[_head];
            var high = _data[(_head + 1) % _data.Length];
            return low | (high << 8);
        }

        /// <summary>
        /// Removes and returns the next byte.
        /// </summary>
        public byte Get()
        {
            if (_length < 1)
                throw new InvalidOperationException("CircularBuffer is empty");
            var value = _data[_head];
            _head = (_head + 1) % _data.Length;
            _length--;
            return value;
        }

        /// <summary>
        /// Removes the next count bytes into dst from index 0.
        /// </summary>
        public void Get(byte[] dst, int count)
        {
            if (count < 0 || count > _length)
                throw new InvalidOperationException("CircularBuffer holds fewer than " + count + " bytes");
            var first = Math.Min(count, _data.Length - _head);
            Buffer.BlockCopy(_data, _head, dst, 0, first);
            Buffer.BlockCopy(_data, 0, dst, first, count - first);
            _head = (_head + count) % _data.Length;
            _length -= count;
        }
    }
}
