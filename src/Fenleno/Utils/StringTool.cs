/*
 * Turns delimited text into typed values and measures or shortens display strings, all through
 * static helpers with no instances. Parsing flows from SplitToArray into the ArrayParseTo*
 * converters and ConvertArrayToList, and the nested Array2/Array3 and Vector helpers call the flat
 * ones once per segment, so most parse failures are logged through Unity's Debug rather than
 * thrown. Two static members keep state across calls: a one-element separator buffer used by the
 * single-char split, and a Vector3 cache that only grows. The width helpers treat characters in
 * U+4E00–U+9FA5 as Chinese and weigh them as two units, and the remaining helpers cover version
 * comparison, ID number checks, random names and line endings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Text.RegularExpressions;

namespace Fenleno.Utils {
    public static class StringTool {
        #region 分割和转换

        /// <summary>
        /// One-element array shared by every single-char SplitToArray call; its only slot is
        /// overwritten with the current separator just before each split.
        /// </summary>
        private static readonly char[] splitorChar = new char[1];

        #region Split 对string分割和转换成其他东西

        /// <summary>
        /// Null or empty input returns the shared empty array without calling Split, and with the
        /// default RemoveEmptyEntries "a,,b" gives ["a","b"] and ",a," gives ["a"]. Also callable
        /// as an extension method.
        /// </summary>
        public static string[] SplitToArray(this string str, char splitor, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries) {
            if (string.IsNullOrEmpty(str)) {
                return Array.Empty<string>();
            }

            splitorChar[0] = splitor;
            return str.Split(splitorChar, options);
        }

        /// <summary>
        /// Same empty-input and empty-entry rules as the single-char overload, splitting on any of
        /// the given characters.
        /// </summary>
        public static string[] SplitToArray(string str, char[] splitors, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries) {
            if (string.IsNullOrEmpty(str)) {
                return Array.Empty<string>();
            }

            return str.Split(splitors, options);
        }

        /// <summary>
        /// Built from the array result, so empty input gives an empty list rather than null.
        /// </summary>
        public static List<string> SplitToList(string str, char splitor, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries) {
            return ConvertArrayToList(SplitToArray(str, splitor, options));
        }

        public static List<string> SplitToList(string str, char[] splitors, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries) {
            return ConvertArrayToList(SplitToArray(str, splitors, options));
        }

        /// <summary>
        /// Each piece goes through short.Parse; see ArrayParseToInt for what a bad piece leaves
        /// behind.
        /// </summary>
        public static short[] SplitToShortArray(string str, char splitor) {
            return ArrayParseToShort(SplitToArray(str, splitor));
        }

        public static short[] SplitToShortArray(string str, char[] splitors) {
            return ArrayParseToShort(SplitToArray(str, splitors));
        }

        public static int[] SplitToIntArray(this string str, char splitor) {
            return ArrayParseToInt(SplitToArray(str, splitor));
        }

        public static int[] SplitToIntArray(string str, char[] splitors) {
            return ArrayParseToInt(SplitToArray(str, splitors));
        }

        /// <summary>
        /// Binds to the char[] overloads; a call with a single char argument resolves to the
        /// default-comma SplitToIntList further down instead.
        /// </summary>
        public static List<int> SplitToIntList(string str, char[] splitors) {
            return ConvertArrayToList(SplitToIntArray(str, splitors));
        }


        /// <summary>
        /// Each piece goes through ArrayParseToFloat, so a bad piece is logged and leaves zeros
        /// rather than throwing.
        /// </summary>
        public static float[] SplitToFloatArray(this string str, char splitor) {
            return ArrayParseToFloat(SplitToArray(str, splitor));
        }

        public static float[] SplitToFloatArray(string str, char[] splitors) {
            return ArrayParseToFloat(SplitToArray(str, splitors));
        }

        public static List<float> SplitToFloatList(string str, char[] splitors) {
            return ConvertArrayToList(SplitToFloatArray(str, splitors));
        }

        /// <summary>
        /// Splits on the outer separator first, then each segment on the inner one: "1,2;3,4" gives
        /// [[1,2],[3,4]], and an empty segment such as the one after a trailing ';' is dropped
        /// rather than becoming an empty row.
        /// </summary>
        public static int[][] SplitToIntArray2(string str, char splitor1 = ';', char splitor2 = ',') {
            var sarr = SplitToArray(str, splitor1);
            int[][] iarr = new int[sarr.Length][];
            for (int i = 0; i < sarr.Length; i++) {
                iarr[i] = SplitToIntArray(sarr[i], splitor2);
            }

            return iarr;
        }

        /// <summary>
        /// Adds one more level above SplitToIntArray2: "1,2;3|4" gives [[[1,2],[3]],[[4]]].
        /// </summary>
        public static int[][][] SplitToIntArray3(string str, char splitor1 = '|', char splitor2 = ';', char splitor3 = ',') {
            var sarr = SplitToArray(str, splitor1);
            int[][][] iarr = new int[sarr.Length][][];
            for (int i = 0; i < sarr.Length; i++) {
                iarr[i] = SplitToIntArray2(sarr[i], splitor2, splitor3);
            }

            return iarr;
        }

        /// <summary>
        /// Float counterpart of SplitToIntArray2, with the same segment and empty-entry rules.
        /// </summary>
        public static float[][] SplitToFloatArray2(string str, char splitor1 = ';', char splitor2 = ',') {
            var sarr = SplitToArray(str, splitor1);
            float[][] iarr = new float[sarr.Length][];
            for (int i = 0; i < sarr.Length; i++) {
                iarr[i] = SplitToFloatArray(sarr[i], splitor2);
            }

            return iarr;
        }

        public static float[][][] SplitToFloatArray3(string str, char splitor1 = '|', char splitor2 = ';', char splitor3 = ',') {
            var sarr = SplitToArray(str, splitor1);
            float[][][] iarr = new float[sarr.Length][][];
            for (int i = 0; i < sarr.Length; i++) {
                iarr[i] = SplitToFloatArray2(sarr[i], splitor2, splitor3);
            }

            return iarr;
        }

        /// <summary>
        /// 分割字符串，忽略重复出现的字符。
        /// 譬如分割 1,2,3,,4 把忽略最中间的两个,连续出现的字符
        /// </summary>
        public static List<string> CustomSplit(string newtext, char splitChar) {
            var listStr = new List<string>();
            var strSb = new StringBuilder();
            // Scans character by character instead of calling Split, so runs of separators and
            // leading or trailing ones never produce empty entries: "1,2,3,,4" gives
            // ["1","2","3","4"].
            for (int i = 0; i < newtext.Length; ++i) {
                char newChar = newtext[i];
                if (newChar == splitChar) {
                    if (strSb.Length > 0) {
                        listStr.Add(strSb.ToString());
                        // Setting Length to zero empties the builder for the next token while
                        // keeping its buffer.
                        strSb.Length = 0;
                    }
                } else {
                    strSb.Append(newChar);
                }
            }

            // Flushes the last token, which has no separator after it.
            if (strSb.Length > 0) {
                listStr.Add(strSb.ToString());
            }

            return listStr;
        }

        #endregion

        #region SplitXXXList/Array

        /// <summary>
        /// Joins with ',' and no trailing comma; the ArrayParseTo* error logs use it to show the
        /// whole input.
        /// </summary>
        public static string StringArrayToString(string[] array) {
            if (array == null || array.Length == 0) {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < array.Length; i++) {
                sb.Append(array[i]);
                if (i != array.Length - 1) {
                    sb.Append(',');
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// 将1,48,-1切割成List<int>
        /// </summary>
        public static List<int> SplitToIntList(string str, char param = ',') {
            var result = new List<int>();
            if (str == "") return result;
            // Unlike SplitToArray this plain Split keeps empty entries, which the loop then skips.
            // A piece that fails int.Parse is logged with the whole input and dropped, so "1,x,3"
            // gives [1,3], not a zero in its place.
            string[] ss = str.Split(new char[1] { param });
            foreach (string s in ss) {
                if (s != "") {
                    try {
                        result.Add(int.Parse(s));
                    } catch {
                        Debug.LogError("转换int出错字符串：" + str);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 将1d,48,-1切割成List<float>
        /// </summary>
        public static List<float> SplitToFloatList(string str, char param = ',') {
            var result = new List<float>();
            if (str == "") return result;
            // No empty-entry check here, so "1,,2" tries float.Parse on "" which throws, logs
            // through Debug.Log and is skipped, giving [1,2].
            string[] ss = str.Split(new char[1] { param });
            foreach (string s in ss) {
                try {
                    result.Add(float.Parse(s));
                } catch {
                    Debug.Log("转换float出错字符串：" + str);
                }
            }

            return result;
        }

        /// <summary>
        /// 将294806625322458,35598238595500,3824823812338切割成List<long>
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="param">切割符</param>
        public static List<long> SplitToLongList(string str, char param = ',') {
            var result = new List<long>();
            if (str == "") return result;
            // Same skip-and-log rule as SplitToIntList, but with long so values beyond int range
            // such as 294806625322458 parse.
            string[] ss = str.Split(new char[1] { param });
            foreach (string s in ss) {
                if (s != "") {
                    try {
                        result.Add(long.Parse(s));
                    } catch {
                        Debug.LogError("转换int出错字符串：" + str);
                    }
                }
            }

            return result;
        }

        public static List<string> SplitToStringList(string str, char param = ',') {
            var result = new List<string>();
            if (str == "") return result;
            // Empty pieces are kept: "a,,b" gives ["a","","b"].
            string[] ss = str.Split(new char[1] { param });
            foreach (string s in ss) {
                try {
                    result.Add(s);
                } catch {
                    Debug.Log("转换string出错字符串：" + str);
                }
            }

            return result;
        }

        /// <summary>
        /// 将2342.23f,123.23切割成Vector2
        /// </summary>
        public static Vector2 SplitToVector2(string str, char splitor = ',') {
            // Components missing from the input stay zero and extras are ignored: "3" gives (3,0),
            // "1,2,9" gives (1,2).
            var re = Vector2.zero;
            float[] stra = SplitToFloatArray(str, splitor);
            if (stra.Length > 0) {
                re.x = stra[0];
            }

            if (stra.Length > 1) {
                re.y = stra[1];
            }

            return re;
        }

        /// <summary>
        /// 将2342.23f,123.23,-52切割成Vector3，默认切割符为','
        /// 譬如预置字段Pos【0,1.23,-3.45】，读取需要进行SplitToVector3操作
        /// </summary>
        private static readonly Dictionary<string, Vector3> vector3CacheDic = new Dictionary<string, Vector3>();

        /// <summary>
        /// Results are stored under the input text alone, so a repeated string returns the cached
        /// vector without parsing again; the cache is static and entries are never removed. Missing
        /// components stay zero, so "1,2" caches (1,2,0).
        /// </summary>
        public static Vector3 SplitToVector3(string str, char splitor = ',') {
            if (!vector3CacheDic.ContainsKey(str)) {
                var re = Vector3.zero;
                try {
                    float[] stra = SplitToFloatArray(str, splitor);
                    if (stra.Length > 0) {
                        re.x = stra[0];
                    }

                    if (stra.Length > 1) {
                        re.y = stra[1];
                    }

                    if (stra.Length > 2) {
                        re.z = stra[2];
                    }
                } catch (Exception e) {
                    Debug.LogError("[StringTool] SplitToVector3 Error! str:" + str + " splitor:" + splitor + " error:" + e.Message);
                }

                // Added after the try, so a string whose parse logged an error is still cached
                // with whatever components were set, and later calls with it return that vector.
                vector3CacheDic.Add(str, re);
                return re;
            }

            return vector3CacheDic[str];
        }


        /// <summary>
        /// 将2342.23f,123.23,-52;232.23,123.23,-52切割成List<Vector3>,切割符为';'
        /// </summary>
        public static List<Vector3> SplitToVector3List(string str) {
            var result = new List<Vector3>();
            // Splits on ';' without removing empty entries, and an empty segment parses to
            // Vector3.zero, so "1,2,3;" gives [(1,2,3),(0,0,0)].
            string[] strs = str.Split(new char[1] { ';' });
            for (int i = 0; i < strs.Length; i++) {
                result.Add(StringTool.SplitToVector3(strs[i]));
            }

            return result;
        }


        /// <summary>
        /// 将2342.23f,123.23,-52;232.23,123.23,-52切割成Vector3[],切割符为';'
        /// </summary>
        public static Vector3[] SplitToVector3Array(string str) {
            // The array is sized from the segment count before parsing, so if an exception stops
            // the loop the later slots stay Vector3.zero and the array is still returned.
            string[] strs = str.Split(new char[1] { ';' });
            var result = new Vector3[strs.Length];


            try {
                for (int i = 0; i < strs.Length; i++) {
                    result[i] = StringTool.SplitToVector3(strs[i]);
                }
            } catch (Exception) {
                Debug.LogError($"SplitToVector3Array Error! str:{str}");
            }


            return result;
        }

        #endregion


        #region convert

        /// <summary>
        /// Pre-sizes the list to the array length so AddRange copies without regrowing.
        /// </summary>
        public static List<string> ConvertArrayToList(string[] array) {
            var listRet = new List<string>(array.Length);
            listRet.AddRange(array);
            return listRet;
        }

        public static List<int> ConvertArrayToList(int[] array) {
            var listRet = new List<int>(array.Length);
            listRet.AddRange(array);
            return listRet;
        }

        public static List<long> ConvertArrayToList(long[] array) {
            var listRet = new List<long>(array.Length);
            listRet.AddRange(array);
            return listRet;
        }

        public static List<float> ConvertArrayToList(float[] array) {
            var listRet = new List<float>(array.Length);
            listRet.AddRange(array);
            return listRet;
        }

        /// <summary>
        /// short.Parse fails on non-numeric text and on values outside -32768 to 32767.
        /// </summary>
        public static short[] ArrayParseToShort(string[] strs) {
            var output = new short[strs.Length];
            try {
                for (int i = 0; i < strs.Length; i++) {
                    output[i] = short.Parse(strs[i]);
                }
            } catch (Exception e) {
                Debug.LogError($"ArrayParseToShort Error! strs:{StringArrayToString(strs)}" + $"\nException:{e}" + $"\nStackTrace:{e.StackTrace}");
            }

            return output;
        }

        /// <summary>
        /// One try wraps the whole loop, so the first bad entry stops parsing: "1,a,3" logs one
        /// error and returns [1,0,0], and entries after the failure stay zero even if valid.
        /// </summary>
        public static int[] ArrayParseToInt(string[] strs) {
            var output = new int[strs.Length];
            try {
                for (int i = 0; i < strs.Length; i++) {
                    output[i] = int.Parse(strs[i]);
                }
            } catch (Exception e) {
                Debug.LogError($"ArrayParseToInt Error! strs:{StringArrayToString(strs)}" + $"\nException:{e}" + $"\nStackTrace:{e.StackTrace}");
            }

            return output;
        }

        public static long[] ArrayParseToLong(string[] strs) {
            var output = new long[strs.Length];
            try {
                for (int i = 0; i < strs.Length; i++) {
                    output[i] = long.Parse(strs[i]);
                }
            } catch (Exception e) {
                Debug.LogError($"ArrayParseToLong Error! strs:{StringArrayToString(strs)}" + $"\nException:{e}" + $"\nStackTrace:{e.StackTrace}");
            }

            return output;
        }

        /// <summary>
        /// float.Parse follows the current culture's number format.
        /// </summary>
        public static float[] ArrayParseToFloat(string[] strs) {
            var output = new float[strs.Length];
            try {
                for (int i = 0; i < strs.Length; i++) {
                    output[i] = float.Parse(strs[i]);
                }
            } catch (Exception e) {
                Debug.LogError($"ArrayParseToFloat Error! strs:{StringArrayToString(strs)}" + $"\nException:{e}" + $"\nStackTrace:{e.StackTrace}");
            }

            return output;
        }

        /// <summary>
        /// Removes every occurrence of trimStr anywhere in the string, not only at the ends: "a-b-"
        /// with "-" gives "ab".
        /// </summary>
        public static string Trim(string str, string trimStr) {
            string newStr = str;
            if (newStr.Contains(trimStr)) {
                newStr = newStr.Replace(trimStr, string.Empty);
            }

            return newStr;
        }

        #endregion


        #region 缩略数字

        /// <summary>
        /// 将数字进行剪短字符串
        /// </summary>
        /// <param name="num">需要剪短的数字</param>
        /// <returns>剪短后的字符串</returns>
        public static string NumToThousand(float num) {
            // Below 100000 the number is only rounded, so 99999.6 gives "100000" and negative
            // numbers never get a unit.
            if (num < 100000) {
                return Mathf.RoundToInt(num).ToString();
            }

            string[] units = { "", "K", "M", "G", "T", "P" };
            float div = 1000.0f;
            var i = 0;
            // Divides by 1000 until the value is under 1000, counting steps as the unit index:
            // 250000 becomes 250 with i=1, giving "250K".
            while (num >= div) {
                num /= div;
                i++;
            }

            // Millions under 10 are shown as thousands to keep more digits: 3500000 reaches 3.5
            // with i=2, is multiplied back to 3500 and prints "3500K", while 12000000 prints
            // "12M".
            if (i == 2 && num < 10) {
                num *= div;
                i = 1;
            }

            return Mathf.RoundToInt(num) + units[i];
        }

        #endregion

        #endregion

        #region 字符串长度

        /// <summary>
        /// 取得字符串长度，一个中文两字符，其他字符一个字符
        /// </summary>
        /// <param name="str">要计算的字符串</param>
        /// <returns>该字符串的长度(字节)</returns>
        public static int GetStringLength(string str) {
            if (str.Equals(string.Empty))
                return 0;

            int len = 0;
            // ASCIIEncoding turns each non-ASCII character into a single byte 63, so counting that
            // byte twice makes a Chinese character count 2 and an ASCII letter 1: "ab中" gives 4.
            ASCIIEncoding ascii = new ASCIIEncoding();
            byte[] bytes = ascii.GetBytes(str);
            for (int i = 0; i <= bytes.Length - 1; i++) {
                if (bytes[i] == 63)
                    len++;
                len++;
            }

            return len;
        }

        /// <summary>
        ///随机产生给定长度的用户名给账户
        ///后面随机的ascii码表示的字符
        /// </summary>
        public static string GetRandomString(int length) {
            var random = new System.Random();
            byte[] buffer = new byte[length];
            int i;
            // Fills only the first length-1 bytes: the first two positions get lowercase ASCII
            // letters and the rest ASCII digits, and the last byte stays zero.
            for (i = 0; i < length - 1; ++i) {
                int cType;
                if (i < 2)
                    cType = random.Next(97, 122);
                else
                    cType = random.Next(48, 57);
                buffer[i] = (byte)cType;
            }

            var uName = System.Text.Encoding.ASCII.GetChars(buffer);
            string name = new string(uName);

            //第一个字符必须为小写字母
            var firstChar =
                ((char)new System.Random((int)System.DateTime.Now.Ticks).Next(97, 122)).ToString();
            // Strips the zero byte left at the end of the buffer, so with the extra first letter
            // the result has exactly length characters for any length of 1 or more, such as
            // "qab123" for 6; for 0 only the single letter is returned.
            name = name.Replace("\0", "");
            var uname = firstChar + name;
            Debug.Log($"随机用户名：{uname}");
            return uname;
        }

        #endregion

        /// <summary>
        /// 从字符串中提取阿拉伯数字
        /// </summary>
        public static int GetIntFromString(string str, int index = 0) {
            // Returns the index-th (zero-based) run of consecutive digits as an int, or -1 when
            // there are fewer runs: for "ab12cd345", index 0 gives 12, index 1 gives 345 and index
            // 2 gives -1.
            int result = -1;
            int tempIndex = -1;
            int i = 0;
            int LastIndex = -1;
            bool inDigitRun = false;
            while (true) {
                // Reaching the end while inside a run still counts that run, so a number at the
                // very end of the string is found.
                if (i >= str.Length) {
                    if (inDigitRun) {
                        tempIndex++;
                        if (tempIndex == index) {
                            result = int.Parse(str.Substring(LastIndex, i - LastIndex));
                        }
                    }

                    break;
                }

                if (!inDigitRun) {
                    if (Char.IsDigit(str[i])) {
                        inDigitRun = true;
                        LastIndex = i;
                    }

                    i += 1;
                } else {
                    if (Char.IsDigit(str[i])) {
                        i += 1;
                    } else {
                        // The run ended at a non-digit; i is not advanced here, so that character
                        // is examined again by the not-in-run branch on the next pass.
                        tempIndex++;
                        if (tempIndex == index) {
                            // A digit run too long for int makes int.Parse throw an
                            // OverflowException out of this method.
                            result = int.Parse(str.Substring(LastIndex, i - LastIndex));
                            break;
                        }

                        inDigitRun = false;
                        LastIndex = -1;
                    }
                }
            }

            return result;
        }

        #region 与文字长度相关，检测存在中文，获得中文字数等，用于GUI换行

        //检测存在中文
        public static bool HasChinese(string str) {
            // The range U+4E00–U+9FA5 is what every Chinese check here uses; characters outside
            // it, including Chinese punctuation, are not counted as Chinese.
            return Regex.IsMatch(str, @"[\u4e00-\u9fa5]");
        }

        //获得中文字数
        public static int GetChineseNum(string str) {
            return Regex.Matches(str, @"[\u4e00-\u9fa5]").Count;
        }

        //获得缓和长度字符串的函数，返回计算的长度
        public static int GetBalancedStringSize(string str) {
            //每个英文符号的含义，需要理解什么是平衡字符串
            // 'A','B','2' 英文半角字符串
            int len = str.Length + GetChineseNum(str);
            // Adds one extra unit per Chinese character on top of Length, so "ab中" gives 3 + 1 =
            // 4.
            return len;
        }

        /// <summary>
        /// 判断字符串是否仅仅由中英文构成,英文不区分大小写
        /// </summary>
        public static bool OnlyChineseAndEnglish(string str) {
            str = str.ToLower(); //由于英文不区分大小写，所以全部统一转成小写
            int chineseNum = Regex.Matches(str, @"[\u4e00-\u9fa5]").Count; //获取中文个数
            int englishNum = Regex.Matches(str, @"[a-z]").Count; //获取英文个数
            // Letters and Chinese characters must account for every character; the empty string
            // gives 0 == 0 and returns true, while "Ab中" is true and "a1" false.
            return chineseNum + englishNum == str.Length ? true : false;
        }

        /// <summary>
        /// 获得字符串中的英文字母数，以及数字
        /// </summary>
        public static int GetEnglishLetterNum(string str) {
            // Counts ASCII digits as well as ASCII letters; punctuation, spaces and other
            // characters add nothing.
            return Regex.Matches(str, @"[A-Za-z0-9]").Count;
        }

        /// <summary>
        /// 获得字符串中的半角字符的个数
        /// </summary>
        public static int GetHalfWidthCharacterCount(string str) {
            // Counts characters from U+0000 to U+00FF, so Latin-1 letters such as 'é' are
            // half-width here too.
            return Regex.Matches(str, @"[\x00-\xff]").Count;
        }

        /// <summary>
        /// 获得字符串中的全角字符的个数
        /// </summary>
        public static int GetFullWidthCharacterCount(string str) {
            // U+FF00 to U+FFFF covers full-width forms such as 'Ａ' (U+FF21).
            return Regex.Matches(str, @"[\uFF00-\uFFFF]").Count;
        }

        /// <summary>
        /// 获得字符串中的半角字符占用的长度
        /// </summary>
        public static int GetHalfWidthLength(string str) {
            //GetHalfWidthCharacterCount 计算半角字符的个数，

            //GetChineseNum  获得所有中文的个数，一个中文占两个半角字符
            return (GetFullWidthCharacterCount(str) + GetChineseNum(str)) * 2 + GetHalfWidthCharacterCount(str);
        }


        public static bool IsValidInputStr(string str) {
            // The + needs at least one character, so "" fails, and spaces or punctuation fail too:
            // "abc中1" passes, "a b" does not.
            string pattern = @"^([A-Za-z0-9]|[\u4E00-\u9FA5])+$";
            return Regex.IsMatch(str, pattern);
        }

        public static int GetValidLetterNum(string str) {
            // Chinese characters weigh 2 and ASCII letters or digits 1, while anything else weighs
            // 0: "ab中!" gives 4.
            return StringTool.GetChineseNum(str) * 2 + StringTool.GetEnglishLetterNum(str);
        }

        /// <summary>
        /// 将string转成可输出短文本
        /// </summary>
        public static string GetShortName(string from) {
            var result = "";
            int maxLength = 10;
            // Text counts as mostly Chinese when its Chinese count reaches 70% of its length
            // truncated to int: a 7-character string needs 4, so "你好世界朋友们" is cut to 5 characters
            // plus "...". An empty string passes with 0 >= 0 and returns "".
            if (StringTool.GetChineseNum(from) >= (int)(from.Length * 0.7f)) {
                //字符串主要由中文构成
                maxLength = 5;
            }

            // Lengths and the cut are in UTF-16 code units, not display width.
            if (from.Length > maxLength) {
                result = from.Substring(0, maxLength);
                result += "...";
            } else {
                result = from;
            }

            return result;
        }

        /// <summary>
        /// 将string转成可输出短文本, 传入长度限制
        /// </summary>
        public static string GetShortNameByLen(string fromStr, int limitLen, string replaceStr = "") {
            var result = "";
            // When the text is mostly Chinese the limit passed in is replaced by 5, so limitLen
            // only applies to other text; replaceStr is appended only when the text was cut.
            if (StringTool.GetChineseNum(fromStr) >= (int)(fromStr.Length * 0.7f)) {
                //字符串主要由中文构成
                limitLen = 5;
            }

            if (fromStr.Length > limitLen) {
                result = fromStr.Substring(0, limitLen);
                result += replaceStr;
            } else {
                result = fromStr;
            }

            return result;
        }

        /// <summary>
        /// 将string转成可输出短文本, 传入长度限制, 中文6，英文8
        /// </summary>
        public static string GetShortStr(string strInput, int intLen) {
            // Leading and trailing whitespace is removed before measuring, so it never counts
            // toward the limit.
            strInput = strInput.Trim();

            //Exception on old mono system - public enum - System.Text.Encoding u32
            if (System.Text.Encoding.Default.GetBytes(strInput).Length > intLen) //6
            {
                var result = "";
                for (int i = 0; i < strInput.Length; i++) {
                    // Checks the byte count before each append, so the last character added can
                    // push the result past intLen: with a UTF-8 Encoding.Default and intLen 6,
                    // "你好世界" is 12 bytes, takes 你 (3) and 好 (6), stops and returns "你好...". Counts
                    // depend on the platform's Encoding.Default.
                    if (System.Text.Encoding.Default.GetBytes(result).Length >= intLen)
                        break;
                    result += strInput.Substring(i, 1);
                }

                result += "...";
                return result;
            }

            return strInput;
        }


        public static string GetShortNameByLenNew(string from, int leng = 4) {
            var result = "";
            int maxLength = 10;
            // Same rule as GetShortName, but leng sets the limit for mostly Chinese text while
            // other text keeps 10.
            if (StringTool.GetChineseNum(from) >= (int)(from.Length * 0.7f)) {
                //字符串主要由中文构成
                maxLength = leng;
            }

            if (from.Length > maxLength) {
                result = from.Substring(0, maxLength);
                result += "...";
            } else {
                result = from;
            }

            return result;
        }

        /// <summary>
        /// 判断是不是短名
        /// </summary>
        public static bool IsNameShort(string name, int length) {
            // Uses the weighted count from GetValidLetterNum, so characters other than Chinese,
            // ASCII letters and digits do not count toward the limit.
            return StringTool.GetValidLetterNum(name) <= length;
        }

        /// <summary>
        /// 获得提交给服务器端的昵称的长度值, 后面服务器端要改成UTF-8
        /// </summary>
        public static int GetNickNameLength(string nick) {
            // Same weighting as GetStringLength, but null and empty input both give 0.
            if (string.IsNullOrEmpty(nick))
                return 0;
            System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();
            byte[] tmpBytes = encoder.GetBytes(nick);
            int length = 0;
            foreach (byte eachByte in tmpBytes) {
                if (eachByte == 63) {
                    length += 2;
                } else {
                    length += 1;
                }
            }

            return length;
        }

        public static string GetNumString(int _index, int _digit) {
            string resultStr = "";
            float _rate = 1f;
            // _rate starts at 10^(_digit-1): for _digit 3 it is 100.
            for (int i = 1; i < _digit; i++) {
                _rate *= 10f;
            }

            // Adds a zero for each power of ten above index+1, padding to _digit digits: index 4
            // with _digit 3 sees 5/100 and 5/10 under 1, giving "005"; a wider number such as
            // index 1234 gets no padding and returns "1235".
            while ((float)(_index + 1) / _rate < 1f) {
                _rate = _rate / 10f;
                resultStr += "0";
            }

            // The printed value is _index + 1, so index 0 prints as 1 with padding.
            resultStr += (_index + 1).ToString();

            return resultStr;
        }

        /// <summary>
        /// 校验中国身份证合法性
        /// </summary>
        public static bool CheckChinaIDCardNumberFormat(string idCardNumber) {
            string Id = idCardNumber;
            bool pstate = true;
            try {
                if (Id.Length != 18) {
                    return false;
                } else {
                    // The first 17 characters must parse as a long of at least 10^16, which
                    // rejects non-digits and a leading zero.
                    var ifOk = Int64.TryParse(Id.Remove(17), out var baseNum);
                    if (!ifOk || baseNum < Math.Pow(10, 16)) {
                        return false;
                    }

                    // The full 18 characters must also parse once 'x' or 'X' is read as 0, so a
                    // last character other than a digit or x fails here.
                    ifOk = Int64.TryParse(Id.Replace('x', '0').Replace('X', '0'), out var id18);
                    if (!ifOk) {
                        return false;
                    }

                    // The two-character prefix must occur somewhere in this list; IndexOf searches
                    // the whole string, which holds the accepted prefixes separated by 'x'.
                    if ("11x22x35x44x53x12x23x36x45x54x13x31x37x46x61x14x32x41x50x62x15x33x42x51x63x21x34x43x52x64x65x71x81x82x91".IndexOf(Id.Remove(2)) == -1) {
                        return false;
                    } else {
                        // Characters 7 to 14 are read as yyyyMMdd and rewritten with dashes:
                        // "19900101" becomes "199001-01" and then "1990-01-01"; inserting at 6
                        // before 4 keeps the second position valid. TryParse rejects impossible
                        // dates such as a 13th month.
                        string birthYear = Id.Substring(6, 8).Insert(6, "-").Insert(4, "-");
                        if (!DateTime.TryParse(birthYear, out DateTime birthday)) {
                            return false;
                        } else {
                            string[] strVarifyCode = "1,0,x,9,8,7,6,5,4,3,2".Split(new char[] {
                                ','
                            });
                            string[] ai = "7,9,10,5,8,4,2,1,6,3,7,9,10,5,8,4,2".Split(new char[] {
                                ','
                            });
                            char[] ch = Id.Remove(17).ToCharArray();
                            int nTemp = 0, nIndex = -1;
                            for (int i = 0; i < 17; i++) {
                                // Each of the first 17 digits is multiplied by its weight from ai,
                                // and the sum modulo 11 picks the expected check character from
                                // strVarifyCode: a remainder of 2 requires 'x'.
                                nTemp += int.Parse(ai[i]) * int.Parse(ch[i].ToString());
                            }

                            Math.DivRem(nTemp, 11, out nIndex);
                            // The last character is lower-cased first, so both 'x' and 'X' match.
                            if (strVarifyCode[nIndex] != Id.Substring(17, 1).ToLower()) {
                                return false;
                            } else {
                                return true;
                            }
                        }
                    }
                }
            } catch (Exception) {
                // Any exception during the checks makes the result false.
                pstate = false;
            }

            return pstate;
        }

        #endregion

        /// <summary>
        /// 版本号比较
        /// versionA < versionB -1
        /// versionA == versionB 0
        /// versionA > version B 1
        /// </summary>
        public static int CompareVersion(string versionA, string versionB) {
            // Equal strings return 0, which also covers two nulls; a single null ranks below any
            // string.
            if (versionA == versionB) {
                return 0;
            }

            if (versionA == null) {
                return -1;
            }

            if (versionB == null) {
                return 1;
            }

            // Empty parts are dropped by the split, and non-numeric parts become zeros through
            // ArrayParseToInt, which logs them.
            int[] arrayA = SplitToIntArray(versionA, '.');
            int[] arrayB = SplitToIntArray(versionB, '.');

            // max comes from the string lengths, which are never smaller than the part counts, so
            // every part is reached.
            int max = Mathf.Max(versionA.Length, versionB.Length);
            for (int i = 0; i < max; i++) {
                // Parts are aligned from the right: index arrayLength - f is negative until the
                // shorter array's parts begin, and those missing leading positions read as 0. For
                // "1.10" and "1.9" the first real pair is 1 and 1, then 10 against 9 returns 1.
                int f = max - i; //倒数第f个数字
                int indexA = arrayA.Length - f;
                int indexB = arrayB.Length - f;
                int iA = indexA >= 0 ? arrayA[indexA] : 0;
                int iB = indexB >= 0 ? arrayB[indexB] : 0;
                if (iA != iB) {
                    if (iA > iB) {
                        return 1;
                    } else {
                        return -1;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// 按操作系统整理文本内的换行符为CRLF或者LF
        //  @text 文本
        //  @isCrlf 是否转换成CRLF格式的，否则就是LF格式
        /// </summary>
        public static string ReplaceEndOfLine(string text, bool isCrlf = true) {
            if (isCrlf) {
                // The lookbehind only checks the character before each bare "\n" without taking
                // it, so existing "\r\n" pairs are not doubled and "\n\n" gives "\r\n\r\n".
                return Regex.Replace(text, @"(?<!\r)\n", "\r\n");
            } else {
                // Only "\r\n" pairs are changed; a lone "\r" is left as it is.
                return text.Replace("\r\n", "\n");
            }
        }
    }
}
