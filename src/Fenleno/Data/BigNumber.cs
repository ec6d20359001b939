/*
 * Wraps a BreakInfinity.BigDouble in a Unity-serializable struct, so values far beyond double
 * range are held as a mantissa and a base-10 exponent. Arithmetic, rounding, logarithms and
 * comparisons all unwrap internalValue, call the matching BigDouble member and wrap the result
 * again. Implicit conversions from int, long, float and double let plain numbers mix into these
 * expressions. Display goes through ToDisplayString. It prints values with at least
 * AbbrStartupDigit integer digits as a two-decimal number plus a letter unit. The static settings
 * it reads are shared by every instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenleno.Data
{
    [System.Serializable]
    public struct BigNumber : IFormattable, IComparable, IComparable<BigNumber>, IEquatable<BigNumber>
    {
        /// <summary>
        /// The only instance field. SerializeField lets Unity serialize it even though it is
        /// private, and every member reads or replaces this one value.
        /// </summary>
        [SerializeField] BreakInfinity.BigDouble internalValue;

        /// <summary>
        /// Optional table from unit index to suffix, checked before the generated letters. Its
        /// suffix is appended with no space, while generated letters follow a space. Null skips the
        /// lookup entirely.
        /// </summary>
        public static Dictionary<long, string> UnitStrDict = null;

        /// <summary>
        /// Decimal digits per unit step: with 3, each unit index covers a factor of 1000 over the
        /// previous one.
        /// </summary>
        public static long DigitsPerUnit = 3;
        /// <summary>
        /// Letters for unit indexes 0 to 25. Larger indexes combine them like spreadsheet column
        /// names, so 25 is Z, 26 is AA and 51 is AZ.
        /// </summary>
        public static string[] AbbrUnitStrings = new string[]
            {
                "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U",
                "V", "W", "X", "Y", "Z"
            };
            

        /// <summary>
        /// With 6, 100000 (exponent 5) is the smallest magnitude shown with a unit, as 1.00 A,
        /// while 99999 still prints in full.
        /// </summary>
        public static long AbbrStartupDigit = 6; //表达数量从几位开始使用简略表达

        public BreakInfinity.BigDouble Value => internalValue;

        /// <summary>
        /// ToDisplayString and the IsNaN and IsInfinity checks read these two parts rather than the
        /// whole BigDouble.
        /// </summary>
        public double Mantissa => internalValue.Mantissa;
        public long Exponent => internalValue.Exponent;

        public BigNumber(double mantissa, long exponent)
        {
            internalValue = new BreakInfinity.BigDouble(mantissa, exponent);
        }

        public BigNumber(BigNumber other)
        {
            internalValue = other.internalValue;
        }


        /// <summary>
        /// All four implicit numeric conversions end here, with int, long and float widened to
        /// double first.
        /// </summary>
        public BigNumber(double value)
        {
            internalValue = value;
        }

        public BigNumber(BreakInfinity.BigDouble value)
        {
            internalValue = value;
        }

        public static BigNumber Normalize(double mantissa, long exponent)
        {
            return new BigNumber(BreakInfinity.BigDouble.Normalize(mantissa, exponent));
        }

        public static BigNumber FromMantissaExponentNoNormalize(double mantissa, long exponent)
        {
            return new BigNumber(BreakInfinity.BigDouble.FromMantissaExponentNoNormalize(mantissa, exponent));
        }
        
        /// <summary>
        /// These are public static fields, not readonly, so an assignment anywhere changes them for
        /// all code. They are built through FromMantissaExponentNoNormalize.
        /// </summary>
        public static BigNumber Zero = FromMantissaExponentNoNormalize(0, 0);

        public static BigNumber One = FromMantissaExponentNoNormalize(1, 0);

        /// <summary>
        /// With exponent long.MinValue this NaN never reaches the unit threshold in
        /// ToDisplayString, so it is printed by BigDouble's F0 formatting; the infinities, with
        /// exponent 0, take the same path.
        /// </summary>
        public static BigNumber NaN = FromMantissaExponentNoNormalize(double.NaN, long.MinValue);

        public static BigNumber PositiveInfinity =
            FromMantissaExponentNoNormalize(double.PositiveInfinity, 0);

        public static BigNumber NegativeInfinity =
            FromMantissaExponentNoNormalize(double.NegativeInfinity, 0);

        /// <summary>
        /// These checks look only at the mantissa, so a value counts as NaN or infinite whenever
        /// its mantissa is, whatever its exponent.
        /// </summary>
        public static bool IsNaN(BigNumber value)
        {
            return double.IsNaN(value.Mantissa);
        }

        public static bool IsPositiveInfinity(BigNumber value)
        {
            return double.IsPositiveInfinity(value.Mantissa);
        }

        public static bool IsNegativeInfinity(BigNumber value)
        {
            return double.IsNegativeInfinity(value.Mantissa);
        }

        public static bool IsInfinity(BigNumber value)
        {
            return double.IsInfinity(value.Mantissa);
        }

        public static BigNumber Parse(string value)
        {
            return new BigNumber(BreakInfinity.BigDouble.Parse(value));
        }


        public double ToDouble()
        {
            return internalValue.ToDouble();
        }

        /// <summary>
        /// Only a boxed BigNumber can be equal here; a boxed BigDouble or double holding the same
        /// value returns false.
        /// </summary>
        public override bool Equals(object other)
        {
            return other is BigNumber && Equals((BigNumber) other);
        }

        public override int GetHashCode()
        {
            return internalValue.GetHashCode();
        }

        /// <summary>
        /// A null argument makes this value the greater one. A boxed BigDouble is passed to
        /// BigDouble's own CompareTo, and any other type throws.
        /// </summary>
        public int CompareTo(object other)
        {
            if (other == null)
            {
                return 1;
            }

            if (other is BigNumber)
            {
                return CompareTo((BigNumber) other);
            }

            if (other is BreakInfinity.BigDouble)
            {
                return internalValue.CompareTo(other);
            }

            throw new ArgumentException("The parameter must be a BigDouble.");
        }

        public int CompareTo(BigNumber other)
        {
            return internalValue.CompareTo(other.internalValue);
        }

        public bool Equals(BigNumber other)
        {
            return internalValue.Equals(other.internalValue);
        }

        /// <summary>
        /// ToString(), the IFormattable overload and the implicit string conversion all give the
        /// unit display. Only ToString(string) reaches BigDouble's own formatting.
        /// </summary>
        public override string ToString()
        {
            return ToDisplayString();
        }

        /// <summary>
        /// Example for 12345678 (mantissa 1.2345678, exponent 7) with the defaults: totalExp is 2,
        /// unitExp 0 and floatExp 2. The mantissa is shifted to 123.45678 and truncated to 123.45,
        /// giving "123.45 A".
        /// </summary>
        public string ToDisplayString()
        {
            //当significand超过阈值AbbrStartupDigit位时，使用AbbrUnitStrings单位命名，以[1.00 aa]格式缩减
            if (Exponent >= AbbrStartupDigit - 1)
            {
                long totalExp = Exponent - (AbbrStartupDigit - 1);
                long unitExp = totalExp / DigitsPerUnit; //最大单位，每DigitsPerUnit位形成单位
                string unitCarry = null;
                long floatExp = totalExp % DigitsPerUnit;//剩余部分，是浮点的
                
                //* 处理多余的尾数浮点，将其浮点平移
                double newMatissa = Mantissa;

                // Multiplies by 10 once per leftover digit, moving those digits from the exponent
                // into the number shown before the unit.
                if (floatExp > 0)
                {
                    for (int i = 0; i < floatExp; i++)
                    {
                        newMatissa *= 10;
                    }
                }
                
                //* 将多余的单位，采用多位字母表达，aa - az, ba - bz ...
                if (UnitStrDict != null && UnitStrDict.TryGetValue(unitExp, out unitCarry))
                {
                    // The int cast truncates toward zero rather than rounding, so 1.239 shows as
                    // 1.23, and "0.00" then pads to two decimals.
                    double floatVal1 = (int)(newMatissa * 100) / 100.0;
                    return floatVal1.ToString("0.00") + unitCarry;
                }

                // Builds the suffix from its last letter backwards. Each pass takes unitExp modulo
                // the alphabet length, and subtracting 1 after the division gives
                // spreadsheet-style letters. For unitExp 52: 52 mod 26 = 0 gives A, then 52/26-1 =
                // 1 gives B, so the suffix is BA.
                while (unitExp >= 0)
                {
                    long curIndex = unitExp % AbbrUnitStrings.Length;
                    if (unitCarry == null)
                    {
                        unitCarry = AbbrUnitStrings[curIndex];
                    }
                    else
                    {
                        unitCarry = AbbrUnitStrings[curIndex] + unitCarry;
                    }

                    // Stops once the remaining index fits one letter, since that letter is the
                    // leading one.
                    if (unitExp < AbbrUnitStrings.Length)
                    {
                        break;
                    }

                    unitExp = unitExp / AbbrUnitStrings.Length - 1;
                }

                double floatVal = (int)(newMatissa * 100) / 100.0;
                return floatVal.ToString("0.00") + " " + unitCarry;
            }

            // Below the threshold the whole value is printed with no decimals through BigDouble's
            // F0 format.
            return internalValue.ToString("F0");
        }

        public readonly string ToString(string format)
        {
            return internalValue.ToString(format);
        }

        /// <summary>
        /// Ignores both format and provider, so string.Format or interpolation with a format
        /// specifier still yields the unit display.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return ToDisplayString();
        }

        /// <summary>
        /// value is a copy of the caller's struct, so replacing its field here leaves the argument
        /// unchanged. The same holds for Negate, the rounding methods and Reciprocate.
        /// </summary>
        public static BigNumber Abs(BigNumber value)
        {
            value.internalValue = BreakInfinity.BigDouble.Abs(value.internalValue);
            return value;
        }

        public static BigNumber Negate(BigNumber value)
        {
            value.internalValue = BreakInfinity.BigDouble.Negate(value.internalValue);
            return value;
        }

        public static int Sign(BigNumber value)
        {
            return BreakInfinity.BigDouble.Sign(value.internalValue);
        }

        public static BigNumber Round(BigNumber value)
        {
            value.internalValue = BreakInfinity.BigDouble.Round(value.internalValue);
            return value;
        }

        public static BigNumber Round(BigNumber value, MidpointRounding mode)
        {
            value.internalValue = BreakInfinity.BigDouble.Round(value.internalValue, mode);
            return value;
        }

        public static BigNumber Floor(BigNumber value)
        {
            value.internalValue = BreakInfinity.BigDouble.Floor(value.internalValue);
            return value;
        }

        public static BigNumber Ceiling(BigNumber value)
        {
            value.internalValue = BreakInfinity.BigDouble.Ceiling(value.internalValue);
            return value;
        }

        public static BigNumber Truncate(BigNumber value)
        {
            value.internalValue = BreakInfinity.BigDouble.Truncate(value.internalValue);
            return value;
        }


        public static BigNumber Add(BigNumber left, BigNumber right)
        {
            return new BigNumber(BreakInfinity.BigDouble.Add(left.internalValue, right.internalValue));
        }

        /// <summary>
        /// Subtraction is addition of the negated right side, through unary minus and Negate.
        /// </summary>
        public static BigNumber Subtract(BigNumber left, BigNumber right)
        {
            return left + (-right);
        }

        public static BigNumber Multiply(BigNumber left, BigNumber right)
        {
            return new BigNumber(BreakInfinity.BigDouble.Multiply(left.internalValue, right.internalValue));
        }

        public static BigNumber Divide(BigNumber left, BigNumber right)
        {
            return new BigNumber(BreakInfinity.BigDouble.Divide(left.internalValue, right.internalValue));
        }

        public static BigNumber Reciprocate(BigNumber value)
        {
            value.internalValue = BreakInfinity.BigDouble.Reciprocate(value.internalValue);
            return value;
        }

        public static implicit operator BigNumber(double value)
        {
            return new BigNumber(value);
        }

        public static implicit operator BigNumber(int value)
        {
            return new BigNumber((double) value);
        }

        /// <summary>
        /// Longs beyond 2^53 can lose low digits when widened to double before wrapping.
        /// </summary>
        public static implicit operator BigNumber(long value)
        {
            return new BigNumber((double) value);
        }

        public static implicit operator BigNumber(float value)
        {
            return new BigNumber((double) value);
        }
        
        public static BigNumber operator -(BigNumber value)
        {
            return BigNumber.Negate(value);
        }

        public static implicit operator string(BigNumber v)
        {
            return v.ToString();
        }

        public static BigNumber operator +(BigNumber left, BigNumber right)
        {
            return BigNumber.Add(left, right);
        }

        public static BigNumber operator -(BigNumber left, BigNumber right)
        {
            return BigNumber.Subtract(left, right);
        }

        public static BigNumber operator *(BigNumber left, BigNumber right)
        {
            return BigNumber.Multiply(left, right);
        }

        public static BigNumber operator /(BigNumber left, BigNumber right)
        {
            return BigNumber.Divide(left, right);
        }

        public static BigNumber operator ++(BigNumber value)
        {
            return BigNumberExtensions.Add(value, 1);
        }

        public static BigNumber operator --(BigNumber value)
        {
            return BigNumberExtensions.Subtract(value, 1);
        }

        /// <summary>
        /// == goes through Equals(BigNumber) and != negates it, while the ordering operators below
        /// use BigDouble's operators directly.
        /// </summary>
        public static bool operator ==(BigNumber left, BigNumber right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BigNumber left, BigNumber right)
        {
            return !(left == right);
        }

        public static bool operator <(BigNumber a, BigNumber b)
        {
            return a.internalValue < b.internalValue;
        }

        public static bool operator <=(BigNumber a, BigNumber b)
        {
            return a.internalValue <= b.internalValue;
        }

        public static bool operator >(BigNumber a, BigNumber b)
        {
            return a.internalValue > b.internalValue;
        }

        public static bool operator >=(BigNumber a, BigNumber b)
        {
            return a.internalValue >= b.internalValue;
        }

        /// <summary>
        /// A NaN on either side returns NaN before any comparison. On a tie Max returns right and
        /// Min returns left.
        /// </summary>
        public static BigNumber Max(BigNumber left, BigNumber right)
        {
            if (IsNaN(left) || IsNaN(right))
            {
                return NaN;
            }

            return (left > right) ? left : right;
        }

        public static BigNumber Min(BigNumber left, BigNumber right)
        {
            if (IsNaN(left) || IsNaN(right))
            {
                return NaN;
            }

            return (left > right) ? right : left;
        }

        /// <summary>
        /// Logarithms come back as plain double; the Pow and Pow10 methods below go the other way
        /// and wrap their BigDouble result.
        /// </summary>
        public static double AbsLog10(BigNumber value)
        {
            return BreakInfinity.BigDouble.AbsLog10(value.internalValue);
        }

        public static double Log10(BigNumber value)
        {
            return BreakInfinity.BigDouble.Log10(value.internalValue);
        }

        public static double Log(BigNumber value, BigNumber @base)
        {
            return BreakInfinity.BigDouble.Log(value.internalValue, @base.internalValue);
        }

        public static double Log(BigNumber value, double @base)
        {
            return BreakInfinity.BigDouble.Log(value.internalValue, @base);
        }

        public static double Log2(BigNumber value)
        {
            return BreakInfinity.BigDouble.Log2(value.internalValue);
        }

        public static double Ln(BigNumber value)
        {
            return BreakInfinity.BigDouble.Ln(value.internalValue);
        }

        public static BigNumber Pow10(double power)
        {
            return new BigNumber(BreakInfinity.BigDouble.Pow10(power));
        }

        public static BigNumber Pow10(long power)
        {
            return new BigNumber(BreakInfinity.BigDouble.Pow10(power));
        }

        public static BigNumber Pow(BigNumber value, BigNumber power)
        {
            return new BigNumber(BreakInfinity.BigDouble.Pow(value.internalValue, power.internalValue));
        }

        public static BigNumber Pow(BigNumber value, long power)
        {
            return new BigNumber(BreakInfinity.BigDouble.Pow(value.internalValue, power));
        }

        public static BigNumber Pow(BigNumber value, double power)
        {
            return new BigNumber(BreakInfinity.BigDouble.Pow(value.internalValue, power));
        }

        public static BigNumber Factorial(BigNumber value)
        {
            return new BigNumber(BreakInfinity.BigDouble.Factorial(value.internalValue));
        }

        public static BigNumber Exp(BigNumber value)
        {
            return new BigNumber(BreakInfinity.BigDouble.Exp(value.internalValue));
        }

        public static BigNumber Sqrt(BigNumber value)
        {
            return new BigNumber(BreakInfinity.BigDouble.Sqrt(value.internalValue));
        }

        public static BigNumber Cbrt(BigNumber value)
        {
            return new BigNumber(BreakInfinity.BigDouble.Cbrt(value.internalValue));
        }
    }
}
