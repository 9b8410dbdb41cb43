/*
 * Parses a string into a nullable long or Guid, returning null instead of throwing when the text
 * is null or malformed.
 */
using System;

namespace TelbeTra
{
	public static class StringExtensions
	{
		public static long? ToLong(this string value)
		{
			long result;
			return long.TryParse(value, out result) ? result : (long?)null;
		}

		public static Guid? ToGuid(this string value)
		{
			Guid result;
			return Guid.TryParse(value, out result) ? result : (Guid?)null;
		}
	}
}
