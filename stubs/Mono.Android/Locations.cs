// Stand-in for Android.Locations: the location manager, fixes from the test provider, listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Locations
{
	public enum Accuracy
	{
		Fine = 1,
		Coarse = 2
	}

	public enum Power
	{
		NoRequirement = 0
	}

	public enum Availability
	{
		OutOfService = 0,
		TemporarilyUnavailable = 1,
		Available = 2
	}

	public class Criteria : Java.Lang.Object
	{
		public Accuracy Accuracy { get; set; }
		public Power PowerRequirement { get; set; }
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider)
		{
			Provider = provider;
		}

		public string Provider { get; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
		/// <summary>Milliseconds since 1970, UTC.</summary>
		public long Time { get; set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Bundle extras);
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		readonly List<ILocationListener> _listeners = new List<ILocationListener>();

		/// <summary>Callbacks come on the main thread; a listener registered again is replaced.</summary>
		public void RequestLocationUpdates(long minTime, float minDistance, Criteria criteria, ILocationListener listener, Looper looper)
		{
			// minTime, minDistance, criteria and looper are ignored in this stub, unlike Android,
			// which throttles updates by time and distance and picks the provider from the
			// criteria.
			lock (_listeners)
				if (!_listeners.Contains(listener))
					_listeners.Add(listener);
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (_listeners)
				_listeners.Remove(listener);
		}

		public bool IsProviderEnabled(string provider)
		{
			// The provider argument is ignored here, unlike Android, which answers for the named
			// provider.
			return Emulator.IsGpsEnabled;
		}

		public void SetTestProviderLocation(string provider, Location location)
		{
			if (!Emulator.IsGpsEnabled)
				return;
			foreach (var listener in Listeners())
				Emulator.Post(() => listener.OnLocationChanged(location));
		}

		public void SetTestProviderEnabled(string provider, bool enabled)
		{
			foreach (var listener in Listeners())
				Emulator.Post(() =>
				{
					if (enabled)
						listener.OnProviderEnabled(provider);
					else
						listener.OnProviderDisabled(provider);
				});
		}

		ILocationListener[] Listeners()
		{
			lock (_listeners)
				return _listeners.ToArray();
		}
	}

	public class LocationChangedEventArgs : EventArgs
	{
		public LocationChangedEventArgs(Location location)
		{
			Location = location;
		}

		public Location Location { get; }
	}

	public class ProviderDisabledEventArgs : EventArgs
	{
		public ProviderDisabledEventArgs(string provider)
		{
			Provider = provider;
		}

		public string Provider { get; }
	}

	public class ProviderEnabledEventArgs : EventArgs
	{
		public ProviderEnabledEventArgs(string provider)
		{
			Provider = provider;
		}

		public string Provider { get; }
	}

	public class StatusChangedEventArgs : EventArgs
	{
		public StatusChangedEventArgs(string provider, Availability status, Bundle extras)
		{
			Provider = provider;
			Status = status;
			Extras = extras;
		}

		public string Provider { get; }
		public Availability Status { get; }
		public Bundle Extras { get; }
	}
}
