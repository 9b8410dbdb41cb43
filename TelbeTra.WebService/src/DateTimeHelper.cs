using System;
using System.Linq;

namespace TelbeTra.WebService
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Appends the local offset only to unspecified-kind values, whose round-trip text lacks
        /// one; UTC values keep their trailing 'Z' and local values their own offset.
        /// </summary>
        public static string ToDateTimeOffsetFormat(this DateTime dt)
        {
            var src = dt.ToString(Constants.DateTimeFormat);
            return src + (dt.Kind == DateTimeKind.Unspecified ? dt.ToString("zzz") : "");
        }

    }
}
