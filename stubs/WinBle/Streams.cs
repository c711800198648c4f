// Stand-in for Windows.Storage.Streams: byte buffers with their writer and reader.
using System.Collections.Generic;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }
        /// <summary>
        /// Read-only here; the real IBuffer.Length also has a setter.
        /// </summary>
        uint Length { get; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] bytes) { Bytes = (byte[])bytes.Clone(); }

        internal byte[] Bytes { get; }
        public uint Capacity => (uint)Bytes.Length;
        public uint Length => (uint)Bytes.Length;
    }

    public sealed class DataWriter
    {
        private readonly List<byte> bytes = new List<byte>();

        public void WriteBytes(byte[] value) { bytes.AddRange(value); }

        public IBuffer DetachBuffer()
        {
            var buffer = new ByteBuffer(bytes.ToArray());
            bytes.Clear();
            return buffer;
        }
    }

    public sealed class DataReader
    {
        private readonly byte[] bytes;
        private int position;

        private DataReader(byte[] bytes) { this.bytes = bytes; }

        /// <summary>
        /// Casts to ByteBuffer, so only this stub's buffers can be read.
        /// </summary>
        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(((ByteBuffer)buffer).Bytes);

        public uint UnconsumedBufferLength => (uint)(bytes.Length - position);

        public void ReadBytes(byte[] value)
        {
            System.Array.Copy(bytes, position, value, 0, value.Length);
            position += value.Length;
        }
    }
}
