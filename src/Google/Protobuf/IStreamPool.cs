/*
 * Pool that wraps a byte range, given as a buffer, offset and count, in an item and later takes
 * that item back.
 */
namespace Google.Protobuf
{
    public interface IStreamPool
    {
        IStreamPoolItem Get(byte[] bytes, int offset, int count);
        void Release(IStreamPoolItem item);
    }
}
