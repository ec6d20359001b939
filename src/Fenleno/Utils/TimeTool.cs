/*
 * Converts between epoch timestamps and DateTime values, and formats durations as clock strings or
 * as Chinese day, hour, minute and second text. Units differ by method: GetTimestamp and
 * GetDateTimeByTimeStamp work in 100-ns ticks, GetTimestampMS, GetDateTimeByTick and most
 * formatters use milliseconds, and the S methods return seconds. Beijing time is a fixed 8-hour
 * offset from UTC, added or removed in ticks (milliseconds times 10,000). dtStart is a separate
 * base that already sits 8 hours past the epoch. The only mutable state is the public dtStart
 * field, so the methods can be called in any order.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Fenleno.Utils
{
    /// <summary>
    /// 类名：时间统一转换
    /// 
    /// 维护积累：
    /// 1）不同运行平台Ticks导致进制差异，多数时间戳模式均为毫秒单位整数；
    /// 
    /// </summary>
    public static class TimeTool
    {
        /// <summary>
        /// 时间戳基准时间 UTC时间
        /// </summary>
        private static readonly DateTime TIMESTAMP_BASE_DATE_TIME = DateTime.Parse("01/01/1970 00:00:00");

        /// <summary>
        /// 北京时区UTC偏移量--影响当前运行平台的时间属性
        /// </summary>
        private static readonly long BEIJING_TIMEZONE_UTC_OFFSET_TRICKS_MS = 8 * 3600 * 1000;

        /// <summary>
        /// 当前时间戳（单位：秒）
        /// </summary>
        /// <returns></returns>
        public static long GetTimestampS()
        {
            // Integer division drops the sub-second part: 1,500 ms gives 1.
            return GetTimestampMS() / 1000;
        }

        /// <summary>
        /// [弃用]获得指定时间的时间戳
        /// </summary>
        /// <returns></returns>
        public static long GetThisTimestampS(int year, int month, int day, int hour, int minute, int second)
        {
            // The arguments are read as Beijing wall-clock time. Subtracting 28,800,000 ms times
            // 10,000 ticks moves the value to UTC before whole seconds are counted from the epoch,
            // so 08:00:00 on the epoch day returns 0. Invalid components make the DateTime
            // constructor throw.
            var date = new DateTime(year, month, day, hour, minute, second);
            date = date.AddTicks(-1 * BEIJING_TIMEZONE_UTC_OFFSET_TRICKS_MS * 10000); // 去掉手机本地的UTC偏移量
            return (date.Ticks - TIMESTAMP_BASE_DATE_TIME.Ticks) / TimeSpan.TicksPerSecond;
        }

        /// <summary>
        /// 当前时间戳（单位：毫秒）
        /// </summary>
        /// <returns></returns>
        public static long GetTimestampMS()
        {
            // GetTimestamp counts 100-ns ticks, and 10,000 ticks make one millisecond.
            return GetTimestamp() / 10000;
        }

        /// <summary>
        /// [弃用]当前时间戳（单位：毫秒）
        /// </summary>
        /// <returns></returns>
        public static long GetTimestamp()
        {
            // DateTime.Now is local device time; the device's own zone offset is taken off it, so
            // the result is a true UTC epoch value in any time zone.
            var now = DateTime.Now;
            //此处需要去掉系统时区offset   另外C#中 北京是  +8 的时区
            var dateTime = now.ToUniversalTime();
            // The difference is in ticks, not milliseconds: one second after the epoch is
            // 10,000,000.
            return dateTime.Ticks - TIMESTAMP_BASE_DATE_TIME.Ticks;
        }

        /// <summary>
        ///  【推荐】 获取时间戳
        /// </summary>
        public static long GetDateTimeStamp(DateTime date)
        {
            // Milliseconds from dtStart, which already includes 8 hours. A date one second after
            // dtStart gives 1,000, earlier dates give negative values, and the cast truncates
            // fractions.
            return (long)(date - dtStart).TotalMilliseconds;
        }
        /// <summary>
        /// 根据时间戳获取 C# 时间
        /// </summary>
        /// <param name="tickms"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeByTick(long tickms)
        {
            // Adds 8 hours to a UTC millisecond timestamp before converting to ticks, so the
            // result reads as Beijing wall-clock time: 0 gives 08:00 on the epoch day.
            var result = TIMESTAMP_BASE_DATE_TIME.AddTicks((tickms + BEIJING_TIMEZONE_UTC_OFFSET_TRICKS_MS) * 10000);
            return result;
        }

        public static DateTime GetDateTimeByTimeStamp(long timeStamp)
        {
            // The argument is counted in 100-ns ticks from dtStart, whereas GetDateTimeStamp
            // returns milliseconds.
            return dtStart.AddTicks(timeStamp);
        }

        /// <summary>
        /// 获取 当日剩余 毫秒数
        /// </summary>
        public static long GetLeftToEndOfDay(long curTimestampMs)
        {
            //常量表示北京时间
            //比如今天　  08:32:12　过了一天
            //   当天结束时间 前一天日的结束时间  加上时区时间
            return (long)(Math.Floor((curTimestampMs + BEIJING_TIMEZONE_UTC_OFFSET_TRICKS_MS) / (24.0 * 3600 * 1000)) * 1000 * 3600 * 24) - BEIJING_TIMEZONE_UTC_OFFSET_TRICKS_MS + ONE_DAY_TRICKS_MS - 1 - curTimestampMs;
        }


        /// <summary>
        /// 判断是否为同一天
        /// </summary>
        public static bool IsDaySpan(long lastTime, long curTime)
        {
            // Both values go through GetDateTimeByTimeStamp, so they are read as ticks after
            // dtStart; the result is true whenever they fall on different calendar dates, in
            // either order.
            var lastDateTime = GetDateTimeByTimeStamp(lastTime);
            var curDateTime = GetDateTimeByTimeStamp(curTime);
            return !lastDateTime.Date.Equals(curDateTime.Date);
        }

        /// <summary>
        ///  获得本月的最后一天
        /// </summary>
        public static DateTime LastDayOfMonth(DateTime datetime)
        {
            // Steps back to day 1, forward one month and back one day, so AddMonths accounts for
            // month length and leap years: any day of February in a leap year gives the 29th.
            var firstDayOfMonth = datetime.AddDays(1 - datetime.Day);
            firstDayOfMonth = firstDayOfMonth.AddMonths(1);
            var lastDayOfMonth = firstDayOfMonth.AddDays(-1);
            // The returned time is 23:59:59 with zero milliseconds, whatever the input's time of
            // day.
            return new DateTime(lastDayOfMonth.Year, lastDayOfMonth.Month, lastDayOfMonth.Day, 23, 59, 59);
        }

        /// <summary>
        /// 转换为毫秒
        /// </summary>
        /// <returns>The into MS.</returns>
        /// <param name="seconds">Seconds.</param>
        public static int ConvertToIntMS(float seconds)
        {
            // 0.25 s gives 250.
            return Mathf.RoundToInt(seconds * 1000);
        }

        /// <summary>
        /// 转换为 00:00 格式
        /// </summary>
        /// <returns>The float to M.</returns>
        /// <param name="f">F.</param>
        public static string ConvertFloatToMMSS(float f)
        {
            // Minutes are not wrapped into hours: 3,700 s gives "61:40", and 75.9 s gives "01:15"
            // because seconds are floored.
            int minute = Mathf.FloorToInt(f / 60);
            int second = Mathf.FloorToInt(f % 60);
            string pre_minute = (minute >= 10) ? (minute.ToString()) : ("0" + (minute));
            string pre_sec = (second >= 10) ? (second.ToString()) : ("0" + (second));
            return (pre_minute + ":" + pre_sec);
        }

        /// <summary>
        /// 格式为：xxxx-x-x x:x:x
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentTimeStr()
        {
            // Uses the device's local time on a 24-hour clock.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 格式化日期为月-日-时-分
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string GetMonthAndDayTimeByTick(long tickms)
        {
            // The invariant culture's short date ("MM/dd/yyyy") and long time ("HH:mm:ss") are
            // split, so the first two fields are month and day on any device culture.
            var dateTime = TIMESTAMP_BASE_DATE_TIME.AddTicks((tickms + BEIJING_TIMEZONE_UTC_OFFSET_TRICKS_MS) * 10000);
            var pureMonthDay = dateTime.ToString("d", CultureInfo.InvariantCulture);
            var pureHourMinute = dateTime.ToString("T", CultureInfo.InvariantCulture);
            var resultMonthDay = pureMonthDay.Split('/');
            var resultHourMinute = pureHourMinute.Split(':');
            // The parts are month, day, hour and minute of Beijing time; the year and seconds are
            // dropped.
            return resultMonthDay[0] + " 月 " + resultMonthDay[1] + " 日  " + resultHourMinute[0] + " 时 " + resultHourMinute[1] + "分";
        }

        /// <summary>
        /// 时间戳转换为日期
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string GetTimeDataBySecond(long tickms)
        {
            // Hours are not wrapped at 24: 90,061,000 ms gives "25:01:01".
            int totalSec = (int)(tickms / 1000);

            // Anything below one second, negative values included, shows all zeros.
            if (totalSec < 1) return "00:00:00";

            var hour = totalSec / 3600;
            totalSec -= hour * 3600;
            var min = totalSec / 60;
            totalSec -= min * 60;
            var sec = totalSec;

            var hourStr = hour.ToString();
            if (hour < 10)
            {
                hourStr = "0" + hour.ToString();
            }
            var minStr = min.ToString();
            if (min < 10)
            {
                minStr = "0" + min.ToString();
            }
            var secStr = sec.ToString();
            if (sec < 10)
            {
                secStr = "0" + sec.ToString();
            }
            return hourStr + ":" + minStr + ":" + secStr;
        }

        /// <summary>
        ///  返回 分:秒
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string GetShortTimeByStamp(long time)
        {
            // 125,000 ms gives 2 minutes and 5 seconds, "02:05"; minutes keep growing past 59, and
            // sub-second parts are dropped.
            var tempTime = time / 1000;
            var fMin = Mathf.FloorToInt(tempTime / 60f);
            var iSec = tempTime - fMin * 60;
            StringBuilder sb = new StringBuilder();
            if (fMin < 10)
            {
                sb.Append("0");
                sb.Append(fMin);
            }
            else
            {
                sb.Append(fMin.ToString());
            }
            sb.Append(":");
            if (iSec < 10)
            {
                sb.Append("0");
                sb.Append(iSec);
            }
            else
            {
                sb.Append(iSec.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取日月格式时间    06月04日
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string GetSimpleMonthAndDayShow(DateTime date)
        {
            // Month and day are each padded to two digits: June 4 gives "06月04日".
            string str = "";
            if (date.Month >= 10)
            {
                str += string.Format("{0}月", date.Month);
            }
            else
            {
                str += string.Format("0{0}月", date.Month);
            }
            if (date.Day >= 10)
            {
                str += string.Format("{0}日", date.Day);
            }
            else
            {
                str += string.Format("0{0}日", date.Day);
            }
            return str;
        }

        /// <summary>
        /// 时间戳转换为日期   X小时XX分XX秒
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string GetTimeDataStringBySecond(long tickms)
        {
            int totalSec = (int)(tickms / 1000);
            // Anything under one second, negative values included, gives the fixed all-zero text.
            if (totalSec < 1) return "0小时0分钟0秒";

            var hour = totalSec / 3600;
            totalSec -= hour * 3600;
            var min = totalSec / 60;
            totalSec -= min * 60;
            var sec = totalSec;

            StringBuilder sb = new StringBuilder();

            // Leading zero units are left out, but once hours appear, minutes always do: 3,725 s
            // gives "1小时2分钟5秒", 3,605 s gives "1小时0分钟5秒", and 65 s gives "1分钟5秒".
            if (hour > 0)
            {
                sb.Append(hour);
                sb.Append("小时");
            }
            if (min > 0 || hour > 0)
            {
                sb.Append(min);
                sb.Append("分钟");
            }

            sb.Append(sec);
            sb.Append("秒");

            return sb.ToString();
        }

        /// <summary>
        /// 获取星期格式时间    星期一
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string GetWeekDayByNum(int day)
        {
            // 1 through 6 give the Chinese numerals one to six and 7 gives 日, so the scale runs
            // Monday to Sunday; any other number, 0 included, gives an empty string.
            switch (day)
            {
                case 1: return "一";
                case 2: return "二";
                case 3: return "三";
                case 4: return "四";
                case 5: return "五";
                case 6: return "六";
                case 7: return "日";
                default: return "";
            }
        }

        /// <summary>
        /// 时间戳转换为日期
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        [Obsolete]
        public static string GetDateString(long _time)
        {
            // new TimeSpan(long) counts 100-ns ticks, so _time is read as ticks from the epoch
            // after it has been shifted into the device's local zone.
            DateTime date = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan tempTime = new TimeSpan(_time);
            DateTime dateTime = date.Add(tempTime);
            string pureMonthDay = dateTime.ToString("d", CultureInfo.InvariantCulture);
            string pureHourMinute = dateTime.ToString("T", CultureInfo.InvariantCulture);
            string[] resultMonthDay = pureMonthDay.Split('/');
            string[] resultHourMinute = pureHourMinute.Split(':');
            return resultMonthDay[0] + " 月 " + resultMonthDay[1] + " 日  " + resultHourMinute[0] + " 时 " + resultHourMinute[1] + "分";
        }
        /// <summary>
        /// Base for GetDateTimeStamp and GetDateTimeByTimeStamp, 8 hours past midnight of the epoch
        /// day; it is a public non-readonly static, so assigning it changes both methods.
        /// </summary>
        public static DateTime dtStart = new DateTime(1970, 1, 1, 8, 0, 0);

        /// <summary>
        /// 时间戳转换为日期:yyyy.MM.dd hh:mm:ss tt
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        [Obsolete]
        public static string GetDetailDateString(long ticks)
        {
            DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan tempTime = new TimeSpan(ticks);
            DateTime dateTime = dt.Add(tempTime);
            // hh is a 12-hour clock, and tt appends the current culture's AM/PM designator.
            return dateTime.ToString("yyyy.MM.dd hh:mm:ss tt");
        }

        public static string GetCountDownString(float timeLeftS)
        {
            // Minutes are not wrapped into hours, so 3,700 s shows "61:40:00".
            var minute = Mathf.FloorToInt(timeLeftS / 60);
            timeLeftS %= 60;
            var sec = Mathf.FloorToInt(timeLeftS);
            timeLeftS -= sec;
            // Hundredths of a second: 65.37 s gives "01:05:37".
            int suffix_hundredth_sec = Mathf.FloorToInt(timeLeftS * 100);
            return string.Format("{0}:{1}:{2}", minute < 10 ? "0" + minute.ToString() : minute.ToString(), sec < 10 ? "0" + sec.ToString() : sec.ToString(), suffix_hundredth_sec < 10 ? "0" + suffix_hundredth_sec.ToString() : suffix_hundredth_sec.ToString());
        }

        public static string GetShortDateString(long time)
        {
            time /= 1000;

            var day = Mathf.FloorToInt(time / (float)(24 * 3600));
            // Days are capped at 7, so a span of a week or more shows "7天". Below a day, only the
            // largest non-zero unit is shown: 5,400 s gives "1小时" and 59 s gives "59秒".
            day = Mathf.Clamp(day, 0, 7);
            if (day > 0)
                return day.ToString() + "天";

            var hour = Mathf.FloorToInt(time / (float)(3600));
            if (hour > 0)
                return hour.ToString() + "小时";

            var min = Mathf.FloorToInt(time / (float)(60));
            if (min > 0)
                return min.ToString() + "分钟";

            return time.ToString() + "秒";
        }

        public static string GetDayDateTime(long time)
        {
            time /= 1000;
            // time / 86,400 is integer division, so CeilToInt receives a whole number and partial
            // days are dropped: 129,600,000 ms gives "1".
            return Mathf.CeilToInt((int)(time / (24 * 3600))).ToString();
        }

        //清理某些时间为 天 或者 小时
        public static string GetDayOrHourDateTime(long time)
        {
            string time_str = "";
            float value = time / 1000f;
            // Each unit is rounded up: 90,000 s gives ceil(1.04) = 2 and "2天", exactly 3,600 s
            // gives day 1 and hour 1 and falls through to "60分钟", 7,200 s gives "2小时", and 0 gives
            // "0分钟".
            var day = Mathf.CeilToInt(value / (24 * 3600));   //向上取整
            if (day <= 1)
            {
                var hour = Mathf.CeilToInt(value / (3600));
                if (hour <= 1)
                {
                    time_str = Mathf.CeilToInt(value / (60)) + "分钟";
                }
                else
                {
                    time_str = hour.ToString() + "小时";
                }
            }
            else
            {
                time_str = day.ToString() + "天";
            }
            return time_str;
        }

        public static string GetDayAndHourDateTime(long time)
        {
            var result = "";
            time /= 1000;
            // Days and the remaining hours are truncated, and zero units are left out: 90,000 s
            // gives "1天1小时", while a span under one hour gives an empty string.
            var day = Mathf.FloorToInt((int)(time / (24 * 3600)));
            if (day > 0)
            {
                result = day.ToString() + "天";
            }
            time -= day * 3600 * 24;
            var hour = Mathf.CeilToInt((int)(time / 3600));
            if (hour > 0)
            {
                result += hour.ToString() + "小时";
            }
            return result;
        }

        public static string GetDateTime(long time)
        {
            var result = "";
            time /= 1000;
            // Truncates to days, hours and minutes and skips zero units; seconds appear only when
            // all three larger units are zero. 3,661 s gives "1时1分", 45 s gives "45秒", and 0 gives
            // an empty string.
            var day = Mathf.FloorToInt((int)(time / (24 * 3600)));
            if (day > 0)
            {
                result = day.ToString() + "天";
            }
            time -= day * 3600 * 24;
            var hour = Mathf.FloorToInt((int)(time / 3600));
            if (hour > 0)
            {
                result += hour.ToString() + "时";
            }
            time -= hour * 3600;
            var min = Mathf.FloorToInt((int)(time / 60));
            if (min > 0)
            {
                result += min.ToString() + "分";
            }
            time -= min * 60;
            var sec = Mathf.FloorToInt((int)time);
            if (day < 1 && hour < 1 && min < 1 && sec > 0)
            {
                result += sec.ToString() + "秒";
            }
            return result;
        }

        /// <summary>
        /// 获取精灵孵化倒计时
        /// </summary>
        /// <param name="tickms"></param>
        /// <returns></returns>
        public static string GetCNShowTimePetEgg(long tickms)
        {
            // A span of a day or more shows days and hours, and a shorter one shows hours and
            // minutes, each padded to two digits: 93,600 s gives "01天02时" and 7,500 s gives
            // "02时05分".
            int totalSec = (int)(tickms / 1000);

            if (totalSec < 1) return "00时00分";

            var day = totalSec / 86400;
            totalSec -= day * 86400;
            var hour = totalSec / 3600;
            totalSec -= hour * 3600;
            var min = totalSec / 60;

            var cnDayStr = day.ToString() + "天";
            if (day < 10)
            {
                cnDayStr = "0" + day.ToString() + "天";
            }
            var cnHourStr = hour.ToString() + "时";
            if (hour < 10)
            {
                cnHourStr = "0" + hour.ToString() + "时";
            }
            if (day > 0)
            {
                return cnDayStr + cnHourStr;
            }

            var cnMinStr = min.ToString() + "分";
            if (min < 10)
            {
                cnMinStr = "0" + min.ToString() + "分";
            }

            return cnHourStr + cnMinStr;
        }

        /// <summary>
        /// 获取月卡倒计时
        /// </summary>
        /// <param name="tickms"></param>
        /// <returns></returns>
        public static string GetCNShowTimeCard(long tickms)
        {
            // Splits time the same way as GetCNShowTimePetEgg and adds a suffix, but under a day
            // with zero whole minutes the minute part is forced to 01: 30 s gives "00时01分后可再次领取".
            // Anything below one second gives an empty string.
            int totalSec = (int)(tickms / 1000);

            if (totalSec < 1) return "";

            var day = totalSec / 86400;
            totalSec -= day * 86400;
            var hour = totalSec / 3600;
            totalSec -= hour * 3600;
            var min = totalSec / 60;

            var cnDayStr = day.ToString() + "天";
            if (day < 10)
            {
                cnDayStr = "0" + day.ToString() + "天";
            }
            var cnHourStr = hour.ToString() + "时";
            if (hour < 10)
            {
                cnHourStr = "0" + hour.ToString() + "时";
            }
            if (day > 0)
            {
                return cnDayStr + cnHourStr + "后可再次领取";
            }

            var cnMinStr = min.ToString() + "分";
            if (min < 10)
            {
                cnMinStr = "0" + min.ToString() + "分";
            }
            if (min > 0)
            {
                return cnHourStr + cnMinStr + "后可再次领取";
            }
            return cnHourStr + "01分后可再次领取";
        }

        /// <summary>
        /// 解析 秒数
        /// </summary>
        /// <param name="tickms"></param>
        /// <returns></returns>
        public static string GetCNShowTimeDataBySecond(long tickms)
        {
            // Always shows all three padded units: 90,061 s gives "01天01时01分". Seconds are
            // dropped, and days above 99 simply get more digits.
            int totalSec = (int)(tickms / 1000);
            if (totalSec < 1) return "00天00时00分";

            var day = totalSec / 86400;
            totalSec -= day * 86400;
            var hour = totalSec / 3600;
            totalSec -= hour * 3600;
            var min = totalSec / 60;

            var cnDayStr = day.ToString() + "天";
            if (day < 10)
            {
                cnDayStr = "0" + day.ToString() + "天";
            }
            var cnHourStr = hour.ToString() + "时";
            if (hour < 10)
            {
                cnHourStr = "0" + hour.ToString() + "时";
            }
            var cnMinStr = min.ToString() + "分";
            if (min < 10)
            {
                cnMinStr = "0" + min.ToString() + "分";
            }

            return cnDayStr + cnHourStr + cnMinStr;
        }

        public static string GetCNShowTimeDataEndless(long tickms)
        {
            // Picks the two largest units by range: days and hours from one day up, hours and
            // minutes from one hour up, otherwise minutes and seconds. 125 s gives "02分05秒" and
            // 3,725 s gives "01时02分".
            int totalSec = (int)(tickms / 1000);
            if (totalSec < 1) return "00分00秒";

            var day = totalSec / 86400;
            totalSec -= day * 86400;
            var hour = totalSec / 3600;
            totalSec -= hour * 3600;
            var min = totalSec / 60;
            totalSec -= min * 60;
            var sec = totalSec;

            var cnDayStr = day.ToString() + "天";
            if (day < 10)
            {
                cnDayStr = "0" + day.ToString() + "天";
            }
            var cnHourStr = hour.ToString() + "时";
            if (hour < 10)
            {
                cnHourStr = "0" + hour.ToString() + "时";
            }
            if (day > 0)
            {
                return cnDayStr + cnHourStr;
            }

            var cnMinStr = min.ToString() + "分";
            if (min < 10)
            {
                cnMinStr = "0" + min.ToString() + "分";
            }

            if (hour > 0)
            {
                return cnHourStr + cnMinStr;
            }

            var cnSecStr = sec.ToString() + "秒";
            if (sec < 10)
            {
                cnSecStr = "0" + sec.ToString() + "秒";
            }

            return cnMinStr + cnSecStr;
        }

        /// <summary>
        ///  z 邮件道具截至时间
        /// </summary>
        /// <param name="tickms"></param>
        /// <returns></returns>
        public static string GetCNShowTimeDataEndless2(long tickms)
        {
            // Clock text with an optional day prefix: 90,061 s gives "01天01:01:01" and 3,725 s
            // gives "01:02:05".
            int totalSec = (int)(tickms / 1000);
            if (totalSec < 1) return "00:00:00";

            var day = totalSec / 86400;
            totalSec -= day * 86400;
            var hour = totalSec / 3600;
            totalSec -= hour * 3600;
            var min = totalSec / 60;
            totalSec -= min * 60;
            var sec = totalSec;

            var cnDayStr = day.ToString() + "天";
            if (day < 10)
            {
                cnDayStr = "0" + day.ToString() + "天";
            }
            var cnHourStr = hour.ToString();
            if (hour < 10)
            {
                cnHourStr = "0" + hour.ToString();
            }
            var cnMinStr = min.ToString();
            if (min < 10)
            {
                cnMinStr = "0" + min.ToString();
            }

            var cnSecStr = sec.ToString();
            if (sec < 10)
            {
                cnSecStr = "0" + sec.ToString();
            }

            if (day > 0)
            {
                return cnDayStr + cnHourStr + ":" + cnMinStr + ":" + cnSecStr;
            }
            return cnHourStr + ":" + cnMinStr + ":" + cnSecStr;
        }


        /// <summary>
        /// 道具大于一天按天显示，升级，打折精确到小时
        /// </summary>
        /// <param name="tickms">毫秒</param>
        /// <returns></returns>
        public static string GetCNShortShowTimeDataBySecond(long tickms)
        {
            // Shows only the largest non-zero unit and adds one to it, even when the span is
            // exact: 86,400,000 ms gives "2天" and 90 s gives "2分钟". Seconds are shown as they are,
            // 0 giving "0秒". Long division truncates toward zero, so negative spans of at least
            // one second reach the last branch: -5,000 ms gives "已过期".
            long totalSec = tickms / 1000;

            var day = totalSec / 86400;
            totalSec -= day * 86400;
            var hour = totalSec / 3600;
            totalSec -= hour * 3600;
            var min = totalSec / 60;
            totalSec -= min * 60;
            var sec = totalSec;

            if (day > 0)
            {
                return (day + 1) + "天";
            }
            if (hour > 0)
            {
                return (hour + 1) + "小时";
            }
            if (min > 0)
            {
                return (min + 1) + "分钟";
            }
            if (sec >= 0)
            {
                return sec + "秒";
            }

            return "已过期";
        }

        /// <summary>
        /// 道具大于一天按天显示，升级，打折精确到小时
        /// </summary>
        /// <param name="tickms">毫秒</param>
        /// <returns></returns>
        public static string GetCNShortShowTimeDataBySecondBag(long tickms)
        {
            // Same as GetCNShortShowTimeDataBySecond except for the shorter hour and minute
            // suffixes: 90 s gives "2分".
            long totalSec = tickms / 1000;

            var day = totalSec / 86400;
            totalSec -= day * 86400;
            var hour = totalSec / 3600;
            totalSec -= hour * 3600;
            var min = totalSec / 60;
            totalSec -= min * 60;
            var sec = totalSec;

            if (day > 0)
            {
                return (day + 1) + "天";
            }
            if (hour > 0)
            {
                return (hour + 1) + "时";
            }
            if (min > 0)
            {
                return (min + 1) + "分";
            }
            if (sec >= 0)
            {
                return sec + "秒";
            }

            return "已过期";
        }

        /// <summary>
        ///  月卡解析
        /// </summary>
        /// <param name="tickms"></param>
        /// <returns></returns>
        public static string GetCNShortShowTimeDataBySecondCard(long tickms)
        {
            // Unlike the two methods above, units are not incremented: 90 s gives "1分钟", and
            // anything from 0 to 59 s also gives "1分钟". Negative spans of at least one whole
            // second give "已过期".
            long totalSec = tickms / 1000;

            var day = totalSec / 86400;
            totalSec -= day * 86400;
            var hour = totalSec / 3600;
            totalSec -= hour * 3600;
            var min = totalSec / 60;
            totalSec -= min * 60;
            var sec = totalSec;

            if (day > 0)
            {
                return day + "天";
            }
            if (hour > 0)
            {
                return hour + "小时";
            }
            if (min > 0)
            {
                return min + "分钟";
            }
            if (sec >= 0)
            {
                return "1分钟";
            }

            return "已过期";
        }

        /// <summary>
        /// 道具倒计时显示（带小时）
        /// </summary>
        /// <param name="tickms"></param>
        /// <returns></returns>
        public static string GetCNRaceShortShowTimeDataBySecond(long tickms)
        {
            // Shows days plus non-zero hours, or hours plus minutes (minutes even when zero), or
            // minutes alone, or seconds. 90,000 s gives "1天1小时", 3,600 s gives "1小时0分钟", 125 s
            // gives "2分钟", and negative spans give "0秒".
            long totalSec = tickms / 1000;

            var day = totalSec / 86400;
            totalSec -= day * 86400;
            var hour = totalSec / 3600;
            totalSec -= hour * 3600;
            var min = totalSec / 60;
            totalSec -= min * 60;
            var sec = totalSec;

            if (day > 0)
            {
                string temp = day + "天";
                if (hour > 0)
                {
                    temp += hour + "小时";
                }

                return temp;
            }
            else
            {
                if (hour > 0)
                {
                    string temp = hour + "小时";
                    if (hour > 0)
                    {
                        temp += min + "分钟";
                    }

                    return temp;
                }
                else
                {
                    if (min > 0)
                    {
                        return min + "分钟";
                    }
                    else
                    {
                        if (sec >= 0)
                        {
                            return sec + "秒";
                        }
                        else
                        {
                            return "0秒";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 86,400,000 ms in one day. GetLeftToEndOfDay floors the 8-hour-shifted timestamp to a
        /// Beijing midnight, subtracts the offset, adds this value and subtracts 1 to reach the
        /// day's last millisecond. A timestamp of 0 (08:00 in Beijing) leaves 57,599,999 ms.
        /// </summary>
        public static readonly long ONE_DAY_TRICKS_MS = 24 * 3600 * 1000;
    }
}
