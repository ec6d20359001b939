// Stand-in for BreakInfinity (BigDouble package): a number of arbitrary magnitude held as mantissa * 10^exponent.
using System;
using System.Globalization;
using System.Text;

namespace BreakInfinity
{
    /// <summary>
    /// Value = Mantissa * 10^Exponent, with 1 &lt;= |Mantissa| &lt; 10 (0 is (0, 0); NaN and the
    /// infinities sit in the mantissa with exponent 0). Mantissas are kept on a grid of 15
    /// significant decimal digits when they lie within rounding noise of it, so values that
    /// are decimals of ordinary size (counts, prices) add, subtract, compare, print and parse
    /// back exactly.
    /// </summary>
    [Serializable]
    public struct BigDouble : IComparable, IComparable<BigDouble>, IEquatable<BigDouble>
    {
        private double mantissa;
        private long exponent;

        /// <summary>Exponent gap above which the smaller addend no longer changes the sum.</summary>
        private const long MaxSignificantDigits = 17;

        private static readonly double[] Powers10 = BuildPowers();

        private static double[] BuildPowers()
        {
            var p = new double[309];
            for (int i = 0; i < p.Length; i++) p[i] = double.Parse("1e" + i, CultureInfo.InvariantCulture);
            return p;
        }

        public BigDouble(double mantissa, long exponent)
        {
            this = Normalize(mantissa, exponent);
        }

        public double Mantissa => mantissa;
        public long Exponent => exponent;

        public static BigDouble FromMantissaExponentNoNormalize(double mantissa, long exponent)
        {
            var r = new BigDouble();
            r.mantissa = mantissa;
            r.exponent = exponent;
            return r;
        }

        public static BigDouble Normalize(double mantissa, long exponent)
        {
            if (double.IsNaN(mantissa) || double.IsInfinity(mantissa)) return FromMantissaExponentNoNormalize(mantissa, 0);
            if (mantissa == 0) return FromMantissaExponentNoNormalize(0, 0);
            int shift = (int)Math.Floor(Math.Log10(Math.Abs(mantissa)));
            double m = shift == 0 ? mantissa : ScaleByPow10(mantissa, -shift);
            if (Math.Abs(m) >= 10) { m /= 10; shift++; }
            else if (Math.Abs(m) < 1) { m *= 10; shift--; }
            // Snapping the mantissa onto a 15-significant-digit grid is particular to this stub.
            // BreakInfinity's Normalize only divides the mantissa by a power of ten, so its
            // mantissas keep the rounding noise of that division, and sums such as 0.1 + 0.2 need
            // not print or compare as exact decimals there the way they do here.
            m = Snap(m);
            if (Math.Abs(m) >= 10) { m /= 10; shift++; }
            return FromMantissaExponentNoNormalize(m, exponent + shift);
        }

        /// <summary>Moves |m| in [1, 10) onto the 15-digit decimal grid when it is within 4 ulps of it.</summary>
        private static double Snap(double m)
        {
            double a = Math.Abs(m);
            double digits = Math.Round(a * 1e14);
            double candidate = digits / 1e14;
            double ulp = Math.BitIncrement(a) - a;
            if (Math.Abs(candidate - a) <= 4 * ulp) a = candidate;
            return m < 0 ? -a : a;
        }

        /// <summary>x * 10^k for any int k, using correctly rounded powers of ten.</summary>
        private static double ScaleByPow10(double x, long k)
        {
            while (k > 308) { x *= 1e308; k -= 308; if (double.IsInfinity(x)) return x; }
            while (k < -308) { x /= 1e308; k += 308; if (x == 0) return x; }
            return k >= 0 ? x * Powers10[k] : x / Powers10[-k];
        }

        private static BigDouble FromDouble(double value) => Normalize(value, 0);

        public static implicit operator BigDouble(double value) => FromDouble(value);

        private bool IsFiniteNonZero => mantissa != 0 && !double.IsNaN(mantissa) && !double.IsInfinity(mantissa);

        public double ToDouble()
        {
            if (!IsFiniteNonZero) return mantissa;
            if (exponent > 308) return mantissa > 0 ? double.PositiveInfinity : double.NegativeInfinity;
            if (exponent < -342) return mantissa > 0 ? 0.0 : -0.0;
            if (exponent >= -8 && exponent <= 36)
            {
                // A mantissa on the 15-digit grid is an exact decimal; scale its digits by an exact
                // power of ten so that the result is that decimal correctly rounded.
                double digits = Math.Round(mantissa * 1e14);
                if (digits / 1e14 == mantissa)
                {
                    long k = exponent - 14;
                    return k >= 0 ? digits * Powers10[k] : digits / Powers10[-k];
                }
            }
            return ScaleByPow10(mantissa, exponent);
        }

        // ---- arithmetic -------------------------------------------------------------------

        public static BigDouble Add(BigDouble left, BigDouble right)
        {
            if (!left.IsFiniteNonZero || !right.IsFiniteNonZero)
            {
                if (left.mantissa == 0) return right;
                if (right.mantissa == 0) return left;
                return FromDouble(left.ToDouble() + right.ToDouble());
            }
            BigDouble big = left, small = right;
            if (small.exponent > big.exponent) { big = right; small = left; }
            long gap = big.exponent - small.exponent;
            if (gap > MaxSignificantDigits) return big;
            // Both addends as multiples of 10^(big.exponent - 14), rounded to whole units: the sum
            // keeps 15 significant digits of the larger one and drops the noise below them.
            double units = Math.Round(big.mantissa * 1e14 + ScaleByPow10(small.mantissa, 14 - gap));
            return Normalize(units, big.exponent - 14);
        }

        public static BigDouble Negate(BigDouble value) => FromMantissaExponentNoNormalize(-value.mantissa, value.exponent);

        public static BigDouble Abs(BigDouble value) => FromMantissaExponentNoNormalize(Math.Abs(value.mantissa), value.exponent);

        public static int Sign(BigDouble value) => value.mantissa > 0 ? 1 : value.mantissa < 0 ? -1 : 0;

        public static BigDouble Multiply(BigDouble left, BigDouble right) =>
            Normalize(left.mantissa * right.mantissa, left.exponent + right.exponent);

        public static BigDouble Divide(BigDouble left, BigDouble right) =>
            Normalize(left.mantissa / right.mantissa, left.exponent - right.exponent);

        public static BigDouble Reciprocate(BigDouble value) => Normalize(1.0 / value.mantissa, -value.exponent);

        // ---- rounding ---------------------------------------------------------------------

        // From 10^16 up every representable value is already whole.
        private static BigDouble RoundWith(BigDouble value, Func<double, double> round)
        {
            if (!value.IsFiniteNonZero || value.exponent >= 16) return value;
            return FromDouble(round(value.ToDouble()));
        }

        public static BigDouble Round(BigDouble value) => RoundWith(value, Math.Round);
        public static BigDouble Round(BigDouble value, MidpointRounding mode) => RoundWith(value, v => Math.Round(v, mode));
        public static BigDouble Floor(BigDouble value) => RoundWith(value, Math.Floor);
        public static BigDouble Ceiling(BigDouble value) => RoundWith(value, Math.Ceiling);
        public static BigDouble Truncate(BigDouble value) => RoundWith(value, Math.Truncate);

        // ---- logarithms and powers --------------------------------------------------------

        /// <summary>log10 of the value; NaN for negative values, -Infinity for 0.</summary>
        public static double Log10(BigDouble value) => value.exponent + Math.Log10(value.mantissa);

        public static double AbsLog10(BigDouble value) => value.exponent + Math.Log10(Math.Abs(value.mantissa));

        public static double Ln(BigDouble value) => Log10(value) * 2.302585092994046;

        public static double Log2(BigDouble value) => Log10(value) / 0.3010299956639812;

        public static double Log(BigDouble value, double @base) => Log10(value) / Math.Log10(@base);

        public static double Log(BigDouble value, BigDouble @base) => Log10(value) / Log10(@base);

        /// <summary>10^power: the integer part becomes the exponent, the fraction the mantissa.</summary>
        public static BigDouble Pow10(double power)
        {
            if (double.IsNaN(power)) return FromMantissaExponentNoNormalize(double.NaN, 0);
            if (power >= 9.2e18) return FromMantissaExponentNoNormalize(double.PositiveInfinity, 0);
            if (power <= -9.2e18) return FromMantissaExponentNoNormalize(0, 0);
            double whole = Math.Floor(power);
            return Normalize(Math.Pow(10, power - whole), (long)whole);
        }

        public static BigDouble Pow10(long power) => FromMantissaExponentNoNormalize(1, power);

        /// <summary>Integer powers by repeated squaring on mantissa and exponent.</summary>
        public static BigDouble Pow(BigDouble value, long power)
        {
            if (power == 0) return FromMantissaExponentNoNormalize(1, 0);
            bool invert = power < 0;
            ulong n = invert ? (ulong)(-(power + 1)) + 1 : (ulong)power;
            BigDouble result = FromMantissaExponentNoNormalize(1, 0), factor = value;
            while (true)
            {
                if ((n & 1) != 0) result = Multiply(result, factor);
                n >>= 1;
                if (n == 0) break;
                factor = Multiply(factor, factor);
            }
            return invert ? Reciprocate(result) : result;
        }

        public static BigDouble Pow(BigDouble value, double power)
        {
            if (Math.Floor(power) == power && Math.Abs(power) < 9.2e18) return Pow(value, (long)power);
            if (double.IsNaN(power) || double.IsNaN(value.mantissa)) return FromMantissaExponentNoNormalize(double.NaN, 0);
            if (value.mantissa == 0) return power > 0 ? value : FromMantissaExponentNoNormalize(double.PositiveInfinity, 0);
            if (value.mantissa < 0) return FromMantissaExponentNoNormalize(double.NaN, 0); // a fractional power of a negative
            double v = value.ToDouble();
            if (v != 0 && !double.IsInfinity(v))
            {
                double r = Math.Pow(v, power);
                if (r != 0 && !double.IsInfinity(r) && Math.Abs(r) >= 1e-300) return FromDouble(r);
            }
            return Pow10(Log10(value) * power);
        }

        public static BigDouble Pow(BigDouble value, BigDouble power) => Pow(value, power.ToDouble());

        public static BigDouble Exp(BigDouble value)
        {
            double x = value.ToDouble();
            double r = Math.Exp(x);
            if (r != 0 && !double.IsInfinity(r)) return FromDouble(r);
            return Pow10(x * 0.4342944819032518); // x * log10(e)
        }

        public static BigDouble Sqrt(BigDouble value)
        {
            if (!value.IsFiniteNonZero) return FromDouble(Math.Sqrt(value.mantissa));
            double m = value.mantissa;
            long e = value.exponent;
            if (e % 2 != 0) { m *= 10; e -= 1; }
            return Normalize(Math.Sqrt(m), e / 2);
        }

        public static BigDouble Cbrt(BigDouble value)
        {
            if (!value.IsFiniteNonZero) return FromDouble(Math.Cbrt(value.mantissa));
            double m = value.mantissa;
            long e = value.exponent;
            long r = ((e % 3) + 3) % 3;
            m *= Powers10[r];
            e -= r;
            return Normalize(Math.Cbrt(m), e / 3);
        }

        /// <summary>n! exactly up to 170!, then Gamma(n + 1) by Stirling's series.</summary>
        public static BigDouble Factorial(BigDouble value)
        {
            double n = value.ToDouble();
            if (double.IsNaN(n) || n < 0) return FromMantissaExponentNoNormalize(double.NaN, 0);
            // This stub gives the exact product for whole n up to 170 and uses Stirling's series
            // only beyond that. BreakInfinity's Factorial applies a Stirling-type approximation to
            // every input, so small factorials there come out approximate rather than exact.
            if (n <= 170 && Math.Floor(n) == n)
            {
                double f = 1;
                for (int i = 2; i <= (int)n; i++) f *= i;
                return FromDouble(f);
            }
            double x = n + 1;
            // ln Gamma(x) = (x - 1/2) ln x - x + ln(2 pi)/2 + 1/(12x) - 1/(360x^3) + 1/(1260x^5)
            double lnGamma = (x - 0.5) * Math.Log(x) - x + 0.9189385332046728
                             + 1 / (12 * x) - 1 / (360 * x * x * x) + 1 / (1260 * Math.Pow(x, 5));
            return Pow10(lnGamma * 0.4342944819032518);
        }

        // ---- comparison -------------------------------------------------------------------

        public int CompareTo(BigDouble other)
        {
            double a = mantissa, b = other.mantissa;
            if (double.IsNaN(a) || double.IsNaN(b)) return a.CompareTo(b);
            if (double.IsInfinity(a) || double.IsInfinity(b))
            {
                if (a == b) return 0;
                if (double.IsInfinity(a)) return a > 0 ? 1 : -1;
                return b > 0 ? -1 : 1;
            }
            if (a == 0 || b == 0 || (a > 0) != (b > 0)) return a.CompareTo(b);
            if (exponent != other.exponent) return (exponent > other.exponent ? 1 : -1) * (a > 0 ? 1 : -1);
            return a.CompareTo(b);
        }

        public int CompareTo(object other)
        {
            if (other == null) return 1;
            if (other is BigDouble b) return CompareTo(b);
            throw new ArgumentException("The parameter must be a BigDouble.");
        }

        private static bool Ordered(BigDouble a, BigDouble b) => !double.IsNaN(a.mantissa) && !double.IsNaN(b.mantissa);

        public static bool operator <(BigDouble a, BigDouble b) => Ordered(a, b) && a.CompareTo(b) < 0;
        public static bool operator <=(BigDouble a, BigDouble b) => Ordered(a, b) && a.CompareTo(b) <= 0;
        public static bool operator >(BigDouble a, BigDouble b) => Ordered(a, b) && a.CompareTo(b) > 0;
        public static bool operator >=(BigDouble a, BigDouble b) => Ordered(a, b) && a.CompareTo(b) >= 0;

        public bool Equals(BigDouble other) =>
            mantissa.Equals(other.mantissa) && (exponent == other.exponent || !IsFiniteNonZero);

        public override bool Equals(object obj) => obj is BigDouble other && Equals(other);

        public override int GetHashCode() => IsFiniteNonZero ? HashCode.Combine(mantissa, exponent) : mantissa.GetHashCode();

        // ---- text -------------------------------------------------------------------------

        /// <summary>
        /// Accepts plain decimals ("1000", "-0.25", any number of digits) and scientific notation
        /// with any exponent ("1.5e12", "1.5E+12", "3e400"), invariant culture.
        /// </summary>
        public static BigDouble Parse(string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            string s = value.Trim();
            var inv = CultureInfo.InvariantCulture;
            int ePos = s.IndexOfAny(new[] { 'e', 'E' });
            if (ePos > 0)
            {
                double m = ParsePlain(s.Substring(0, ePos), out long extra);
                long e = long.Parse(s.Substring(ePos + 1), NumberStyles.AllowLeadingSign, inv);
                return Normalize(m, e + extra);
            }
            double d = ParsePlain(s, out long shift);
            return shift == 0 ? FromDouble(d) : Normalize(d, shift);
        }

        // A plain decimal as double * 10^shift; shift is non-zero only when it overflows a double.
        private static double ParsePlain(string s, out long shift)
        {
            shift = 0;
            double d = double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (!double.IsInfinity(d) || s.IndexOf("Infinity", StringComparison.Ordinal) >= 0 || s.IndexOf('\u221E') >= 0) return d;
            // Too many integer digits for a double: keep the leading 17 and count the rest.
            int start = s[0] == '-' || s[0] == '+' ? 1 : 0;
            int dot = s.IndexOf('.');
            string intPart = (dot < 0 ? s.Substring(start) : s.Substring(start, dot - start)).TrimStart('0');
            string lead = intPart.Length > 17 ? intPart.Substring(0, 17) : intPart;
            shift = intPart.Length - lead.Length;
            d = double.Parse(lead, NumberStyles.None, CultureInfo.InvariantCulture);
            return s[0] == '-' ? -d : d;
        }

        public override string ToString() => ToString("G");

        /// <summary>
        /// "G" (or null/empty): the shortest text that Parse reads back to this same value, plain
        /// for ordinary magnitudes ("1234", "0.5"), else "mantissaE+exponent" ("1.5E+30").
        /// "F"n: fixed point with n decimals, written out in full at any magnitude.
        /// "E"n: mantissa with n decimals and the exponent ("1.50E+12").
        /// </summary>
        public string ToString(string format)
        {
            var inv = CultureInfo.InvariantCulture;
            if (double.IsNaN(mantissa) || double.IsInfinity(mantissa)) return mantissa.ToString(inv);
            char kind = string.IsNullOrEmpty(format) ? 'G' : char.ToUpperInvariant(format[0]);
            int digits = -1;
            if (format != null && format.Length > 1 && !int.TryParse(format.Substring(1), NumberStyles.None, inv, out digits))
                throw new FormatException("Format '" + format + "' is not supported.");
            switch (kind)
            {
                case 'F':
                    return ToFixed(digits < 0 ? 2 : digits);
                case 'E':
                {
                    int n = digits < 0 ? 6 : digits;
                    double m = Math.Round(mantissa, Math.Min(n, 15), MidpointRounding.AwayFromZero);
                    long e = exponent;
                    if (Math.Abs(m) >= 10) { m /= 10; e++; }
                    return m.ToString("F" + n, inv) + "E" + (e < 0 ? "-" : "+") + Math.Abs(e).ToString(inv);
                }
                case 'G':
                case 'R':
                {
                    if (mantissa == 0) return "0";
                    if (exponent >= -7 && exponent < 15)
                    {
                        string plain = ToDouble().ToString("R", inv);
                        if (Parse(plain).Equals(this)) return plain;
                    }
                    return mantissa.ToString("R", inv) + "E" + (exponent < 0 ? "-" : "+") + Math.Abs(exponent).ToString(inv);
                }
                default:
                    throw new FormatException("Format '" + format + "' is not supported.");
            }
        }

        private string ToFixed(int decimals)
        {
            var inv = CultureInfo.InvariantCulture;
            if (exponent < 16) return ToDouble().ToString("F" + decimals, inv);
            // Whole number beyond double's integer precision: the mantissa's digits, then zeros.
            string m = Math.Abs(mantissa).ToString("R", inv);
            int ePos = m.IndexOf('E');
            if (ePos >= 0) m = m.Substring(0, ePos);
            string sig = m.Replace(".", "");
            var sb = new StringBuilder();
            if (mantissa < 0) sb.Append('-');
            sb.Append(sig);
            sb.Append('0', (int)Math.Min(exponent + 1 - sig.Length, int.MaxValue / 2));
            if (decimals > 0) sb.Append('.').Append('0', decimals);
            return sb.ToString();
        }
    }
}
