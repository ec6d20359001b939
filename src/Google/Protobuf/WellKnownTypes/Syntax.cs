/*
 * Proto syntax versions, with each member tagged by its original proto enum name.
 */
namespace Google.Protobuf.WellKnownTypes
{
    public enum Syntax
    {
        [Reflection.OriginalName("SYNTAX_PROTO2")] Proto2 = 0,
        
        [Reflection.OriginalName("SYNTAX_PROTO3")] Proto3 = 1
    }
}
