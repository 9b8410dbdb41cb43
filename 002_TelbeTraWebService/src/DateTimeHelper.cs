using System;
using System.Linq;

namespace TelbeTra.WebService
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Appends the local offset only when the round-trip text lacks a '+', so UTC values keep
        /// their trailing 'Z' and unspecified-kind values gain an offset they otherwise lack.
        /// </summary>
        public static string ToDateTimeOffsetFormat(this DateTime dt)
        {
            var src = dt.ToString("o");
            return src + (src.Contains("+") ? "" : dt.ToString("zzz"));
        }

    }
}
