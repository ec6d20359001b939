/*
 * Randomness, rounding, digit, angle, bitmask and coordinate helpers for Unity code. All random
 * values come from UnityEngine.Random, so they share its global state and seed. The range helpers
 * are built on GetRandomFloat and GetRandomInt, and the item pickers on GetRandomItem. The class
 * keeps no state of its own, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Fenleno.Utils
{
    public static class MathTool
    {
        /// <summary>
        /// 获得随机int(右闭区间)
        /// </summary>
        public static int GetRandomIntIncludeEnd(int start, int end) { return GetRandomInt(start, end + 1); }
        /// <summary>
        /// 获得随机int(左闭右开区间)
        /// </summary>
        public static int GetRandomInt(int start, int end) { return Random.Range(start, end); }
        /// <summary>
        /// 获得随机float(左闭右开区间)
        /// </summary>
        public static float GetRandomFloat(float start, float end) { return Random.Range(start, end); }
        /// <summary>
        /// 获得随机欧拉角(Y轴)
        /// </summary>
        public static Quaternion GetRandomEuler(int start, int end) { return Quaternion.Euler(0, Random.Range(start, end), 0); }
        /// <summary>
        /// 获得随机欧拉角(Y轴)
        /// </summary>
        public static Quaternion GetRandomEuler(float start, float end) { return Quaternion.Euler(0, Random.Range(start, end), 0); }
        /// <summary>
        /// 获得XZ平面随机点(XZ轴以中心向四周偏移，range为偏移最大值,不含y轴)
        /// </summary>
        public static Vector3 GetRandomPoint(Vector3 pos, float range) { return new Vector3(pos.x + GetRandomFloat(-range, range), 0, pos.z + GetRandomFloat(-range, range)); }
        /// <summary>
        /// 获得XYZ平面随机点(XY轴以中心向四周偏移，range为偏移最大值, 除去近边界)
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="minRange">最小值</param>
        /// <param name="maxRange">最大值</param>
        /// <returns></returns>
        public static Vector3 GetRandomPoint(Vector3 pos, float minRange, float maxRange)
        {
            // x and y each get an offset from GetRandomRange, with a size between minRange and
            // maxRange and a random sign, so the point stays out of a square of half-width
            // minRange around pos; z is copied from pos.
            return new Vector3(pos.x + GetRandomRange(minRange, maxRange),
                pos.y + GetRandomRange(minRange, maxRange), 
                pos.z);

        }

        /// <summary>
        /// CheckInLimit(0.5f) chooses the positive band or the mirrored negative band with even
        /// odds; for minRange 2 and maxRange 5 the result lies between 2 and 5 or between -5 and
        /// -2.
        /// </summary>
        public static float GetRandomRange(float minRange, float maxRange)
        {
            if (CheckInLimit(0.5f))
            {
                return GetRandomFloat(minRange, maxRange);
            }

            return GetRandomFloat(-maxRange, -minRange);
        }

        /// <summary>
        /// 获得XY平面随机点(XY轴以中心向四周偏移，range为偏移最大值)
        /// </summary>
        public static Vector3 GetRandomPointXY(Vector3 pos, float range) { return new Vector3(pos.x + GetRandomFloat(-range, range), pos.y + GetRandomFloat(-range, range), 0); }

        /// <summary>
        /// 随机获得矩形范围内的点
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static Vector3 GetRandomPointFormRect(Rect r) { return new Vector3(GetRandomFloat(r.x, r.xMax), 0, GetRandomFloat(r.y, r.yMax)); }
        /// <summary>
        /// 0~1 几率
        /// </summary>
        public static bool CheckInLimit(float limit)
        {
            // Exactly 1 and exactly 0 skip the draw, so certainty and impossibility never depend
            // on it; otherwise a draw in 0..1 must be below limit, so 0.3 passes about 30% of the
            // time, above 1 always passes and below 0 never does.
            if (limit == 1)
                return true;
            if (limit == 0)
                return false;
            return GetRandomFloat(0f, 1f) < limit;
        }

        /// <summary>
        /// 随机获得list中的一个元素
        /// </summary>
        public static T GetRandomItem<T>(List<T> list) { return list[GetRandomInt(0, list.Count)]; }
        /// <summary>
        /// 随机获得数组中的一个元素
        /// </summary>
        public static T GetRandomItem<T>(T[] list) { return list[GetRandomInt(0, list.Length)]; }

        /// <summary>
        /// 随机获得一个非某元素外的数组元素
        /// </summary>
        public static T GetRandomItemNoRepeat<T>(T[] list, T item)
        {
            // With one element there is nothing else to pick, so it logs and returns list[0], even
            // when that element is the excluded item.
            if (list.Length <= 1)
            {
                Debug.LogError("只有一个元素，无法随机");
                return list[0];
            }
            // Works on a copy, so the caller's array is not changed; List.Remove drops only the
            // first equal element, so other copies of item can still be returned.
            List<T> ls = new List<T>();
            ls.AddRange(list);
            if (ls.Contains(item))
                ls.Remove(item);
            return GetRandomItem(ls);
        }

        /// <summary>
        /// 随机获得一个非某些元素外的数组元素
        /// </summary>
        public static T GetRandomItemNoRepeat<T>(T[] list, List<T> items)
        {
            if (list.Length <= 1)
            {
                Debug.LogError("只有一个元素，无法随机");
                return list[0];
            }
            List<T> ls = new List<T>();
            ls.AddRange(list);
            // Each entry in items removes one matching element, so listing a value twice removes
            // two copies of it.
            foreach (var item in items)
            {
                if (ls.Contains(item))
                    ls.Remove(item);
            }
            return GetRandomItem(ls);
        }

        /// <summary>
        /// 随机获得数组中多个不重复元素
        /// </summary>
        public static List<T> GetRandomItemsFormArray<T>(T[] list, int count = 1)
        {
            // Draws without replacement: each pick is removed from the working copy, and count is
            // capped at the array length, so asking for 3 from a 2-element array returns both in
            // random order.
            List<T> ls = new List<T>();
            List<T> rs = new List<T>();
            ls.AddRange(list);
            count = Mathf.Min(count, ls.Count);
            for (int i = 0; i < count; i++)
            {
                var index = GetRandomInt(0, ls.Count);
                rs.Add(ls[index]);
                ls.RemoveAt(index);
            }
            return rs;
        }

        /// <summary>
        /// 获取随机范围值，自动判断大小写
        /// </summary>
        public static float RandomRange(float x, float y)
        {
            // Orders the bounds first, so RandomRange(5, 2) draws between 2 and 5 just as
            // RandomRange(2, 5) does.
            if (x <= y)
            {
                return Random.Range(x, y);
            }
            else
            {
                return Random.Range(y, x);
            }
        }

        /// <summary>
        /// 依据随机几率，判断是否成立
        /// </summary>
        public static bool IsPercentTrue(float percent)
        {
            // Random.value includes 0 and 1 and the test is >=, so 1 always passes and 0 passes
            // only on a draw of exactly 0; CheckInLimit instead uses a strict < test.
            return percent >= Random.value;
        }

        /// <summary>
        /// 计算正常化percent 0~1， 不会大于1
        /// </summary>
        public static float GetPercent(float a, float b)
        {
            // A zero denominator counts as complete and returns 1; otherwise the ratio is clamped,
            // so GetPercent(3, 2) gives 1 and GetPercent(-1, 4) gives 0.
            if (b == 0)
                return 1;
            return Mathf.Clamp01(a / b);
        }

        /// <summary>
        /// Float四舍五入
        /// </summary>
        public static float Round(float value, int digits, float minValue = 0)
        {
            // Math.Round rounds midpoints to even by default, so 2.5 with 0 digits gives 2.
            // Results at or below minValue are raised to it, so with the default of 0 a negative
            // value becomes 0.
            var v = (float)Math.Round(value, digits);
            if (v <= minValue)
            {
                v = minValue;
            }
            return v;
        }

        /// <summary>
        /// 保险近似等
        /// </summary>
        public static bool NearlyEqual(float a, float b, float epsilon = 0.0001f)
        {
            var absA = Math.Abs(a);
            var absB = Math.Abs(b);
            var diff = Math.Abs(a - b);

            // Exact equality, including equal infinities, returns at once. When a value is zero or
            // the gap is below float.Epsilon, an absolute test against epsilon * float.Epsilon is
            // used. Otherwise the relative test below applies.
            if (a == b)
            { // shortcut, handles infinities
                return true;
            }
            else if (a == 0 || b == 0 || diff < float.Epsilon)
            {
                // a or b is zero or both are extremely close to it
                // relative error is less meaningful here
                return diff < epsilon * float.Epsilon;
            }
            else
            {
                // Divides the gap by the sum of the magnitudes: 1000 against 1000.1 gives 0.1 /
                // 2000.1, about 0.00005, which is under 0.0001, so the result is true.
                return diff / (absA + absB) < epsilon;
            }
        }

        /// <summary>
        /// 保留指定小数位数，不会自动进位
        /// </summary>
        public static float TrimFloat(float value, int digit)
        {
            // Floors the scaled value, which rounds toward negative infinity: 3.789 with 2 digits
            // becomes 3.78, but -3.781 becomes -3.79.
            float pow = (float)Math.Pow(10, digit);
            return Mathf.Floor(value * pow) / pow;
        }

        /// <summary>
        /// 获得int型一个数十进制每一位
        /// </summary>
        public static int[] GetDigit(int num)
        {
            // Works on the absolute value and lists digits from the most significant one: for 405,
            // 405/100%10 = 4, 405/10%10 = 0 and 405%10 = 5, giving [4, 0, 5].
            num = Math.Abs(num);
            var arr = new int[GetDigitCount(num)];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = num / (int)Math.Pow(10, arr.Length - i - 1) % 10;
            }
            return arr;
        }

        /// <summary>
        /// 获得int型一个数的十进制位数
        /// </summary>
        public static int GetDigitCount(int num)
        {
            num = Math.Abs(num);
            // Zero starts the count at 1 because the loop never runs for it; any other value adds
            // one per division by 10, so 1234 counts 4.
            var count = num == 0 ? 1 : 0;
            while (num > 0)
            {
                num /= 10;
                count += 1;
            }
            return count;
        }

        public static float NormalizeUnsignedAngle(float angle)
        {
            // Maps any angle into [0, 360): 725 becomes 725 - 2*360 = 5, -30 becomes -30 + 360 =
            // 330, and -360 becomes 0.
            if (angle >= 360)
            {
                angle -= Mathf.FloorToInt(angle / 360) * 360;
            }
            else if (angle < 0)
            {
                angle += Mathf.CeilToInt(-angle / 360) * 360;
            }

            return angle;
        }

        /// <summary>
        /// Returns the signed angle (in degree) between a->b in rotating along n
        /// Unsigned angle is wrt to n
        /// </summary>
        public static float SignedAngleBetween(Vector3 a, Vector3 b, Vector3 n)
        {
            float angle = Vector3.Angle(a, b);
            // Vector3.Angle is unsigned, from 0 to 180; the sign depends on whether cross(a, b)
            // points along n. Mathf.Sign(0) is 1, so parallel vectors, or a cross product
            // perpendicular to n, give a positive result.
            float sign = Mathf.Sign(Vector3.Dot(n, Vector3.Cross(a, b)));
            return angle * sign;
        }

        /// <summary>
        /// 获得Y轴x度
        /// </summary>
        public static Quaternion GetRotate(float degree)
        {
            float x = 0;
            // Builds the Y-axis quaternion directly from the half angle, (0, sin(d/2), 0,
            // cos(d/2)); 90 gives about (0, 0.7071, 0, 0.7071), the same rotation as
            // Quaternion.Euler(0, 90, 0).
            float y = 1 * Mathf.Sin(degree / 2 * Mathf.Deg2Rad);
            float z = 0;
            float w = Mathf.Cos(degree / 2 * Mathf.Deg2Rad);
            return new Quaternion(x, y, z, w);
        }


        public static float DistanceBetweenRayAndPoint(Ray ray, Vector3 point)
        {
            // The magnitude of the cross product with Unity's normalized ray direction is the
            // perpendicular distance to the infinite line, so points behind the origin are
            // measured to its backward extension.
            return Vector3.Cross(ray.direction, point - ray.origin).magnitude;
        }

        /// <summary>
        /// Checks if position is set as 1 in mask
        /// </summary>
        public static bool CheckBitMask(int mask, int bitPosition)
        {
            if (bitPosition < 0)
            {
                return false;
            }

            // C# uses only the low 5 bits of an int shift count, so bitPosition 33 tests bit 1,
            // and position 31 is the sign bit.
            int lBitPosition = 1 << bitPosition;
            return ((mask & lBitPosition) != 0);
        }

        /// <summary>
        /// Returns a mask where the bitPositions are set as 1 and rest as 0
        /// </summary>
        public static int BuildBitMask(params int[] bitPositions)
        {
            int mask = 0;
            for (int i = 0; i < bitPositions.Length; i++)
            {
                // Negative positions add nothing; BuildBitMask(0, 3) gives 1 | 8 = 9, and a
                // repeated position has no extra effect because of the OR.
                int index = (bitPositions[i] < 0) ? 0 : (1 << bitPositions[i]);
                mask = mask | index;
            }

            return mask;
        }


        /// <summary>
        /// 笛卡尔坐标转换为极坐标
        /// </summary>
        public static Vector2 CartesianToPolar(Vector3 point)
        {
            Vector2 polar;

            //calculate longitude
            polar.y = Mathf.Atan2(point.x, point.z);

            //calculate latitude
            float xzLen = new Vector2(point.x, point.z).magnitude;
            // polar.x is latitude measured with -y, so it is positive below the horizon, matching
            // Unity's positive X pitch. polar.y is longitude from +Z toward +X, so (1, 0, 0) gives
            // (0, 90). The length of the point is dropped.
            polar.x = Mathf.Atan2(-point.y, xzLen);

            //convert to degrees
            polar *= Mathf.Rad2Deg;

            return polar;
        }

        /// <summary>
        /// 极坐标转换为笛卡尔坐标
        /// </summary>
        public static Vector3 PolarToCartesian(Vector2 polar, float radius = 1f)
        {
            Vector3 v = new Vector3(0, 0, radius);
            // Undoes CartesianToPolar by pitching, then yawing, a forward vector of length radius;
            // (0, 90) with radius 1 gives (1, 0, 0).
            return Quaternion.Euler(polar.x, polar.y, 0) * v;
        }
    }
}
