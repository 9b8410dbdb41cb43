/*
 * Fixed string identifiers for event types, most of them path-like under "/General", plus a device
 * identifier and a speed ceiling.
 */
namespace TelbeTra
{
	public static class Constants
	{
		public static readonly string EnvironmentEventId = "Environmental";
		public static readonly string OtherEventId = "/General/Other Event";
		public static readonly string EngineStartEventId = "/General/Engine Started";
		public static readonly string EngineStopEventId = "/General/Engine Stopped";
		public static readonly string LogOnEventId = "/General/Log On";
		public static readonly string LogOffEventId = "/General/Log Off";
		public static readonly string StartLogEventId = "/General/Start Log Segment";
		public static readonly string StopLogEventId = "/General/Stop Log Segment";
		public static readonly string ImageEventId = "/Image";

		/// <summary>
		/// A single constant device identifier, so every install reports the same value.
		/// </summary>
		public static readonly string DeviceId = "AppTest-01";

		/// <summary>
		/// The name gives the unit as knots.
		/// </summary>
		public static readonly int MaxKtsSpeedAllowed = 40;
	}
}
