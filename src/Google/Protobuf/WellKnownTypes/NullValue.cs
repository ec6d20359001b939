/*
 * Single-member enum whose zero value is tagged with the proto name NULL_VALUE.
 */
namespace Google.Protobuf.WellKnownTypes
{
    public enum NullValue
    {
        [Reflection.OriginalName("NULL_VALUE")] NullValue = 0
    }
}
