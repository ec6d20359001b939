// Stand-in for Unity.Burst (Burst compiler package): the option enums taken by WithBurst; nothing is compiled.
namespace Unity.Burst
{
    public enum FloatMode
    {
        Default = 0,
        Fast = 3,
    }

    public enum FloatPrecision
    {
        Standard = 0,
        Medium = 2,
    }
}
