// Stand-in for the Windows Runtime byte buffers (Windows.Storage.Streams and the IBuffer.ToArray extension of
// System.Runtime.WindowsRuntime), which no package serves to net48: a DataWriter that gathers bytes into a buffer.
using System.Collections.Generic;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    public sealed class DataWriter
    {
        private readonly List<byte> bytes = new List<byte>();

        public void WriteBytes(byte[] value)
        {
            bytes.AddRange(value);
        }

        /// <summary>The bytes written so far; the writer starts empty again.</summary>
        public IBuffer DetachBuffer()
        {
            ByteBuffer buffer = new ByteBuffer(bytes.ToArray());
            bytes.Clear();
            return buffer;
        }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] data) { Data = data; }
        internal byte[] Data { get; }
        public uint Length => (uint)Data.Length;
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static byte[] ToArray(this IBuffer source)
        {
            return (byte[])((ByteBuffer)source).Data.Clone();
        }
    }
}
