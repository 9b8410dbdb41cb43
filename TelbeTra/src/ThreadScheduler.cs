using System;
using System.Collections.Generic;
using System.Threading;

namespace TelbeTra
{
	/// <summary>
	/// Repeating background jobs; each runs every interval for the life of the app.
	/// </summary>
	public static class ThreadScheduler
	{
		private static readonly List<Timer> _timers = new List<Timer>();

		public static void Add(Action action, int milliseconds)
		{
			lock (_timers)
				_timers.Add(new Timer(_ => action(), null, milliseconds, milliseconds));
		}
	}
}
