/*
 * Reinterprets the raw bits of floats, doubles and bools as same-sized integers and back, without
 * numeric conversion, by writing one field of a shared overlaid struct and reading another.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class MineConvert
{
    /// <summary>
    /// Every field starts at offset 0, so all of them share the same memory, and the 4-byte and
    /// 8-byte pairs line up exactly.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct TypeConvert
    {
        [FieldOffset(0)]
        public Byte ByteValue;
        [FieldOffset(0)]
        public bool BoolValue;
        [FieldOffset(0)]
        public uint UIntValue;
        [FieldOffset(0)]
        public float FloatValue;

        [FieldOffset(0)]
        public Int64 LongValue;
        [FieldOffset(0)]
        public double DoubleValue;
    }

    /// <summary>
    /// One static instance serves every method, and each method writes it and then reads it
    /// straight back.
    /// </summary>
    static TypeConvert typeConvert;

    public static uint FloatToUInt(float value)
    {
        typeConvert.FloatValue = value;
        // For example, 1.0f comes back as 0x3F800000, its IEEE 754 bit pattern.
        return typeConvert.UIntValue;
    }

    public static float UIntToFloat(uint value)
    {
        typeConvert.UIntValue = value;
        return typeConvert.FloatValue;
    }

    public static long DoubleToLong(double value)
    {
        typeConvert.DoubleValue = value;
        return typeConvert.LongValue;
    }

    public static double LongToDouble(long value)
    {
        typeConvert.LongValue = value;
        return typeConvert.DoubleValue;
    }

    public static uint BoolToUInt(bool value)
    {
        // A bool fills only the first byte, so the other three bytes are cleared first, and true
        // then yields 1.
        typeConvert.UIntValue = 0;
        typeConvert.BoolValue = value;
        return typeConvert.UIntValue;
    }

    public static bool UIntToBool(uint value)
    {
        typeConvert.UIntValue = value;
        // Only the byte at offset 0 is read back as the bool.
        return typeConvert.BoolValue;
    }
}
