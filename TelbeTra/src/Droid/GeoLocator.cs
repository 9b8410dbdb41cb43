/*
 * Makes the static LocationServiceManager available to shared code as IGeoLocator through
 * DependencyService. Each method forwards its call unchanged, so listener handling, the last
 * location, logging and purging to the database all happen inside the manager.
 */
using System;
using Xamarin.Forms;

[assembly: Dependency(typeof(TelbeTra.Droid.GeoLocator))]

namespace TelbeTra.Droid
{
	/// <summary>
	/// Hands each call to LocationServiceManager.
	/// </summary>
	public class GeoLocator : IGeoLocator
	{
		public void AddPositionListener(Action<GeoLocation> listener)
		{
			LocationServiceManager.AddPositionListener(listener);
		}

		public void RemovePositionListener(Action<GeoLocation> listener)
		{
			LocationServiceManager.RemovePositionListener(listener);
		}

		public GeoLocation GetLastLocation()
		{
			return LocationServiceManager.GetLastLocation();
		}

		public void StartLogger(Guid groupId)
		{
			LocationServiceManager.StartLogger(groupId);
		}

		public void StopLogger()
		{
			LocationServiceManager.StopLogger();
		}

		public void PurgeToDb()
		{
			LocationServiceManager.PurgeToDb();
		}
	}
}
