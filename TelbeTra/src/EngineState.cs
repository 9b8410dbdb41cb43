/*
 * A process-wide engine on/off flag, read and set without locking.
 */
namespace TelbeTra
{
	public static class EngineState
	{
		public static bool IsEngineOn { get; set; }
	}
}
