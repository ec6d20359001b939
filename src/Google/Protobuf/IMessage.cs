/*
 * Message contracts: the base interface merges from and writes to coded streams, reports its size
 * and exposes a descriptor, and the generic one adds typed merging, equality and cloning.
 */
using Google.Protobuf.Reflection;

namespace Google.Protobuf
{
    public interface IMessage
    {
        void MergeFrom(CodedInputStream input);

        void WriteTo(CodedOutputStream output);

        int CalculateSize();
        MessageDescriptor Descriptor { get; }
    }

    public interface IMessage<T> : IMessage, System.IEquatable<T>, IDeepCloneable<T>
        where T : IMessage<T> 
    {
        void MergeFrom(T message);
    }
}
