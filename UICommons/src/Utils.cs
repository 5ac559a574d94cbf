/*
 * Two static helpers: decoding Base64 text as UTF-8, and formatting a count of seconds as a
 * clock-style duration.
 */
using System;
using System.Text;

namespace UICommons
{
    public static class Utils
    {
        /// <summary>
        /// Base64(UTF-8)编码的字符串解码
        /// </summary>
        public static string DecodeBase64String(string base64String)
        {
            // Null or empty input returns an empty string without decoding. Text that is not valid
            // Base64 makes Convert.FromBase64String throw FormatException.
            if (string.IsNullOrEmpty(base64String))
                return string.Empty;
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64String));
        }

        /// <summary>
        /// 秒数格式化为 mm:ss，超过一小时为 hh:mm:ss
        /// </summary>
        public static string FormatPeroid(long seconds)
        {
            // Negative seconds are clamped to zero, so the result is never negative.
            TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, seconds));
            if (span.TotalHours >= 1)
            {
                // Hours come from TotalHours, so spans over a day keep counting. For example, 3725
                // gives "01:02:05" and 90000 gives "25:00:00".
                return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
            }
            // Under one hour, for example 125 gives "02:05".
            return string.Format("{0:D2}:{1:D2}", span.Minutes, span.Seconds);
        }
    }
}
