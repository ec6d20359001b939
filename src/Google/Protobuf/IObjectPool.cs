/*
 * Pool contract that hands out and takes back message instances of type T.
 */
namespace Google.Protobuf
{
    public interface IObjectPool<T> where T : IMessage<T>
    {
        T Get();
        void Release(T t);
    }
}
