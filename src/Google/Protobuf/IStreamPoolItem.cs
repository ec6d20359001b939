/*
 * Pooled stream item that exposes its byte buffer and a length.
 */
namespace Google.Protobuf
{
    public interface IStreamPoolItem
    {
        byte[] GetBuffer();
        int GetLength();
    }
}
