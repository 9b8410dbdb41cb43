/*
 * Tracks the binding to LocationService. When Android hands over a binder of the expected type, it
 * is stored, marked bound and announced through ServiceConnected; a disconnect only clears the
 * bound flag and keeps the stored binder.
 */
using System;
using Android.Content;
using Android.OS;

namespace TelbeTra.Droid
{
	/// <summary>
	/// Raises ServiceConnected with the binder once LocationService is bound.
	/// </summary>
	public class LocationServiceConnection : Java.Lang.Object, IServiceConnection
	{
		/// <summary>
		/// The empty delegate lets the event be raised without a null check when nobody has
		/// subscribed.
		/// </summary>
		public event EventHandler<ServiceConnectedEventArgs> ServiceConnected = delegate { };

		public LocationServiceBinder Binder { get; set; }

		public LocationServiceConnection(LocationServiceBinder binder)
		{
			Binder = binder;
		}

		public void OnServiceConnected(ComponentName name, IBinder service)
		{
			var binder = service as LocationServiceBinder;
			if (binder != null)
			{
				Binder = binder;
				Binder.IsBound = true;
				ServiceConnected(this, new ServiceConnectedEventArgs() { Binder = service });
			}
		}

		public void OnServiceDisconnected(ComponentName name)
		{
			if (Binder != null)
			{
				Binder.IsBound = false;
			}
		}
	}
}
