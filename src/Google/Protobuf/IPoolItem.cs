/*
 * Contract for items that can be cleared through Clear.
 */
namespace Google.Protobuf
{
    public interface IPoolItem
    {
        void Clear();
    }
}
