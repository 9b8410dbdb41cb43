/*
 * Static hub between shared code and the Android LocationService. Init starts and binds the
 * service on a background task, and once binding delivers the instance, InitService subscribes to
 * its events and stores it. Before that point, StartLogger remembers the group id for InitService
 * to use, while StopLogger, PurgeToDb and GetLastLocation do nothing or return null. Each location
 * fix is converted to a GeoLocation and passed to every registered listener. Cleanup unsubscribes
 * from the service and drops both the service and the listeners.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;

namespace TelbeTra.Droid
{
	public static class LocationServiceManager
	{
		private static List<Action<GeoLocation>> _listeners { get; set; }
		private static LocationService _service { get; set; }
		private static Guid? _pendingLoggerGroup { get; set; }
		private static Context _context { get; set; }

		public static void Init(Context ctx)
		{
			// Starting and binding happen inside a Task, so Init returns before binding completes
			// and _service stays null until ServiceConnected fires.
			Task task = new Task(delegate
			{

				Intent serviceToStart = new Intent(ctx, typeof(LocationService));
				ctx.StartService(serviceToStart);
				_context = ctx;

				LocationServiceConnection locationServiceConnection = new LocationServiceConnection(null);
				// On connection, the binder is cast to LocationServiceBinder to reach the
				// in-process service, which is registered here and then starts location updates.
				locationServiceConnection.ServiceConnected += (object sender, ServiceConnectedEventArgs e) =>
				{
					LocationServiceBinder binder = e.Binder as LocationServiceBinder;
					LocationService service = binder.GetService();
					LocationServiceManager.InitService(service);
					service.StartLocationUpdates();
					global::Android.Util.Log.Debug("Service bound success", "Yes!");
				};
				ctx.BindService(serviceToStart, locationServiceConnection, global::Android.Content.Bind.AutoCreate);

			});
			task.Start();
		}

		public static void InitService(LocationService service)
		{
			service.LocationChanged += LocationServiceListener;
			service.ProviderDisabled += LocationServiceDisabled;

			_service = service;
			// A group id stored by StartLogger before binding is used once and then cleared.
			if (_pendingLoggerGroup != null)
			{
				_service.StartLogging(_pendingLoggerGroup.Value);
				_pendingLoggerGroup = null;
			}
		}

		public static void AddPositionListener(Action<GeoLocation> action)
		{
			// The list is created lazily on the first add.
			if (_listeners == null)
				_listeners = new List<Action<GeoLocation>>();
			_listeners.Add(action);
		}

		public static void RemovePositionListener(Action<GeoLocation> action)
		{
			// Creating the list here means Remove never runs against null.
			if (_listeners == null)
				_listeners = new List<Action<GeoLocation>>();
			_listeners.Remove(action);
		}

		public static void StartLogger(Guid groupId)
		{
			if (_service != null)
			{
				_service.StartLogging(groupId);
			}
			else
			{
				// Only the latest pending id is kept, so two calls before binding start logging
				// with the second id.
				_pendingLoggerGroup = groupId;
			}
		}

		public static void StopLogger()
		{
			// Before binding this does nothing, and it leaves any pending group id in place, so a
			// later binding still starts logging.
			if (_service != null)
			{
				_service.StopLogging();
			}
		}

		public static void PurgeToDb()
		{
			if (_service != null)
			{
				_service.PurgeDbBuffer();
			}
		}

        public static GeoLocation GetLastLocation()
        {
            if(_service != null)
            {
                return _service.GetLastLocation();
            }
            return null;
        }

		public static void LocationServiceDisabled(object sender, ProviderDisabledEventArgs args)
		{
			// The dialog uses the context saved by Init, and its OK button opens the system
			// location-source settings screen.
			var builder = new AlertDialog.Builder(_context);
			builder.SetTitle("DalleNo require GPS to be enabled to run properly. Click OK to enable GPS in your settings.");
			builder.SetPositiveButton("OK", delegate (object senderAlert, DialogClickEventArgs eAlert) {
				Intent gpsOptionsIntent = new Intent(
					global::Android.Provider.Settings.ActionLocationSourceSettings);
				_context.StartActivity(gpsOptionsIntent);
			});
			builder.Show();
		}

		public static void LocationServiceListener(object sender, LocationChangedEventArgs args)
		{
			if (_listeners != null && _listeners.Count > 0)
			{
				// Each listener receives its own new GeoLocation instance.
				foreach (var action in _listeners)
				{
					// IsRecord is false when the service marked a fix as not stored by setting its
					// Accuracy to NaN; for example, Accuracy 5 gives true and NaN gives false.
					action(new GeoLocation()
					{
						Accuracy = args.Location.Accuracy,
						Latitude = args.Location.Latitude,
						Longitude = args.Location.Longitude,
						Time = DateTimeUtil.ToDateTime(args.Location.Time),
						IsRecord = !Double.IsNaN(args.Location.Accuracy)
					});
				}
			}
		}

		public static void Cleanup()
		{
			if (_service != null)
			{
				_service.LocationChanged -= LocationServiceListener;
				_service.ProviderDisabled -= LocationServiceDisabled;
				_service = null;
			}
			if (_listeners != null)
				_listeners.Clear();
			// Afterwards _listeners is always a fresh empty list, so later adds and removes start
			// from nothing.
			_listeners = new List<Action<GeoLocation>>();
		}
	}
}
