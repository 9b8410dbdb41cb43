/*
 * A process-wide logger on/off flag; MapPage reads it when building its map.
 */
namespace TelbeTra
{
	public static class LoggerState
	{
		public static bool IsLoggerOn { get; set; }
	}
}
