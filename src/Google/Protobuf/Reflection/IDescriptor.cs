/*
 * Common descriptor surface: a short name, a full name and the owning file descriptor.
 */
namespace Google.Protobuf.Reflection
{
    public interface IDescriptor
    {
        string Name { get; }
        string FullName { get; }
        FileDescriptor File { get; }
    }
}
