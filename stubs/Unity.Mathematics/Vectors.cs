// Stand-in for Unity.Mathematics (Unity package): float2/3/4, int2/int4 and quaternion, componentwise as in the package.
using System;
using System.Globalization;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2 : IEquatable<float2>, IFormattable
    {
        public float x;
        public float y;

        public static readonly float2 zero;

        public float2(float x, float y) { this.x = x; this.y = y; }

        public float this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; default: throw new ArgumentException("index must be between[0...1]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new ArgumentException("index must be between[0...1]"); } }
        }

        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);

        public static implicit operator float2(int2 v) => new float2(v.x, v.y);
        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);

        public bool Equals(float2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object o) => o is float2 v && Equals(v);
        /// <summary>
        /// HashCode.Combine is randomized per process, so hashes differ between runs. They also
        /// differ from the package, which hashes through math.hash. Use the hash only within one
        /// run, never stored or compared across processes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        /// <summary>
        /// This stub formats with the invariant culture. The package's float2.ToString uses the
        /// current culture, which under some locales writes a decimal comma. The same holds for
        /// float3, float4 and quaternion below.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float2({0}f, {1}f)", x, y);
        public string ToString(string format, IFormatProvider formatProvider) =>
            string.Format("float2({0}f, {1}f)", x.ToString(format, formatProvider), y.ToString(format, formatProvider));
    }

    [Serializable]
    public struct float3 : IEquatable<float3>, IFormattable
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new ArgumentException("index must be between[0...2]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new ArgumentException("index must be between[0...2]"); } }
        }

        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);

        public bool Equals(float3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object o) => o is float3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float3({0}f, {1}f, {2}f)", x, y, z);
        public string ToString(string format, IFormatProvider formatProvider) =>
            string.Format("float3({0}f, {1}f, {2}f)", x.ToString(format, formatProvider), y.ToString(format, formatProvider), z.ToString(format, formatProvider));
    }

    [Serializable]
    public struct float4 : IEquatable<float4>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public bool Equals(float4 rhs) => x == rhs.x && y == rhs.y && z == rhs.z && w == rhs.w;
        public override bool Equals(object o) => o is float4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float4({0}f, {1}f, {2}f, {3}f)", x, y, z, w);
    }

    [Serializable]
    public struct int2 : IEquatable<int2>, IFormattable
    {
        public int x;
        public int y;

        public static readonly int2 zero;

        public int2(int x, int y) { this.x = x; this.y = y; }
        /// <summary>Each component truncated toward zero.</summary>
        public int2(float2 v) { x = (int)v.x; y = (int)v.y; }

        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);

        public bool Equals(int2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object o) => o is int2 v && Equals(v);
        /// <summary>
        /// The package computes int2 hashes with math.hash. This multiply-and-xor mix gives
        /// different values, so hashes from this stub won't match those from the package.
        /// </summary>
        public override int GetHashCode() => unchecked(x * 73856093 ^ y * 19349663);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "int2({0}, {1})", x, y);
        public string ToString(string format, IFormatProvider formatProvider) =>
            string.Format("int2({0}, {1})", x.ToString(format, formatProvider), y.ToString(format, formatProvider));
    }

    [Serializable]
    public struct int4 : IEquatable<int4>
    {
        public int x;
        public int y;
        public int z;
        public int w;

        public int4(int x, int y, int z, int w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public int this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; case 3: return w; default: throw new ArgumentException("index must be between[0...3]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; case 3: w = value; break; default: throw new ArgumentException("index must be between[0...3]"); } }
        }

        public bool Equals(int4 rhs) => x == rhs.x && y == rhs.y && z == rhs.z && w == rhs.w;
        public override bool Equals(object o) => o is int4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "int4({0}, {1}, {2}, {3})", x, y, z, w);
    }

    /// <summary>Unit quaternion stored as float4 (x, y, z imaginary, w real).</summary>
    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }

        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        public bool Equals(quaternion x) => value.Equals(x.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "quaternion({0}f, {1}f, {2}f, {3}f)", value.x, value.y, value.z, value.w);
    }
}
