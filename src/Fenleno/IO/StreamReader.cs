namespace Fenleno.IO
{
    /// <summary>
    /// Reads a package segment from a byte array in network byte order (big-endian), as
    /// StreamWriter writes it. Index is the read position, Length the array's length.
    /// </summary>
    public class StreamReader
    {
        private byte[] data;

        public int Index { get; private set; }

        public int Length
        {
            get { return data.Length; }
        }

        public static StreamReader CreateSegmentStreamReader(byte[] data)
        {
            return new StreamReader() { data = data };
        }

        public byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            System.Array.Copy(data, Index, bytes, 0, count);
            Index += count;
            return bytes;
        }

        public short ReadShort()
        {
            return (short)ReadBigEndian(2);
        }

        public int ReadInt()
        {
            return (int)ReadBigEndian(4);
        }

        public long ReadLong()
        {
            return ReadBigEndian(8);
        }

        public void Close()
        {
            data = null;
        }

        private long ReadBigEndian(int size)
        {
            long value = 0;
            for (int i = 0; i < size; i++)
            {
                value = (value << 8) | data[Index + i];
            }
            Index += size;
            return value;
        }
    }
}
