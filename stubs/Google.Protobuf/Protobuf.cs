// Stand-in for Google.Protobuf (protobuf runtime): the types named by the tree's own copies of the protobuf interfaces (src/Google); src calls none of their members.
namespace Google.Protobuf
{
    public sealed class CodedInputStream { }

    public sealed class CodedOutputStream { }
}

namespace Google.Protobuf.Reflection
{
    public sealed class MessageDescriptor { }

    public sealed class FileDescriptor { }

    /// <summary>The name an enum value has in the .proto file.</summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class OriginalNameAttribute : System.Attribute
    {
        public string Name { get; }

        public OriginalNameAttribute(string name)
        {
            Name = name;
        }
    }
}
