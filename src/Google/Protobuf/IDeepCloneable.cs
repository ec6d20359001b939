/*
 * Types that can produce a clone of type T through Clone.
 */
namespace Google.Protobuf
{
    public interface IDeepCloneable<T>
    {
        T Clone();
    }
}
