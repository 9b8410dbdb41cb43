using System;

namespace TelbeTra.Droid
{
	public static class DateTimeUtil
	{
		/// <summary>
		/// Android's fix time, milliseconds since 1970 in UTC, as local time.
		/// </summary>
		public static DateTime ToDateTime(long milliseconds)
		{
			return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
		}
	}
}
