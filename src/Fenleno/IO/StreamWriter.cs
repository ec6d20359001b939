namespace Fenleno.IO
{
    /// <summary>
    /// Writes a package segment into a growing byte buffer in network byte order (big-endian), as
    /// StreamReader reads it. Length is the count of bytes written so far.
    /// </summary>
    public class StreamWriter
    {
        private byte[] buffer;

        public int Length { get; private set; }

        public static StreamWriter CreateSegmentStreamWriter(int capacity)
        {
            return new StreamWriter() { buffer = new byte[capacity] };
        }

        public void WriteBytes(byte[] bytes)
        {
            Reserve(bytes.Length);
            bytes.CopyTo(buffer, Length);
            Length += bytes.Length;
        }

        public void WriteShort(short value)
        {
            WriteBigEndian(value, 2);
        }

        public void WriteInt(int value)
        {
            WriteBigEndian(value, 4);
        }

        public void WriteLong(long value)
        {
            WriteBigEndian(value, 8);
        }

        /// <summary>
        /// A copy of the bytes written.
        /// </summary>
        public byte[] GetData()
        {
            byte[] data = new byte[Length];
            System.Array.Copy(buffer, data, Length);
            return data;
        }

        private void WriteBigEndian(long value, int size)
        {
            Reserve(size);
            for (int i = size - 1; i >= 0; i--)
            {
                buffer[Length + i] = (byte)value;
                value >>= 8;
            }
            Length += size;
        }

        private void Reserve(int size)
        {
            if (Length + size > buffer.Length)
            {
                System.Array.Resize(ref buffer, System.Math.Max(buffer.Length * 2, Length + size));
            }
        }
    }
}
