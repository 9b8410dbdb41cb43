/*
 * Manages GeoLocation listeners, returns the last location, and runs a logger started per group
 * Guid, then stopped and purged.
 */
using System;

namespace TelbeTra
{
	public interface IGeoLocator
	{
		void AddPositionListener (Action<GeoLocation> listener);

		void RemovePositionListener (Action<GeoLocation> listener);

		GeoLocation GetLastLocation ();

		void StartLogger (Guid groupId);

		void StopLogger ();

		void PurgeToDb ();
	}
}
