/*
 * Binder returned when a component binds to LocationService, so a caller in the same process can
 * reach the service instance through GetService. ServiceConnectedEventArgs carries that binder to
 * connection listeners.
 */
using System;
using Android.OS;

namespace TelbeTra.Droid
{
	public class LocationServiceBinder : Binder
	{
		LocationService _service;
		public bool IsBound;

		public LocationServiceBinder(LocationService service)
		{
			_service = service;
		}

		public LocationService GetService()
		{
			return _service;
		}
	}

	public class ServiceConnectedEventArgs : EventArgs
	{
		public IBinder Binder { get; set; }
	}
}
