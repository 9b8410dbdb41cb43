using Android.App;
using Android.Content;
using Android.OS;
using Android.Locations;
using System;
using System.Collections.Generic;
using System.Runtime;
using Android.Content.PM;
using SQLite;

namespace TelbeTra.Droid
{
	/// <summary>
	/// Provides location updates and methods for turning updates on and off.
	/// </summary>
	[Service]
	public class LocationService : Service, ILocationListener
	{
		/// <summary>
		/// Each event starts with an empty delegate so it can be raised without a null check.
		/// </summary>
		public event EventHandler<LocationChangedEventArgs> LocationChanged = delegate { };
		public event EventHandler<ProviderDisabledEventArgs> ProviderDisabled = delegate { };
		public event EventHandler<ProviderEnabledEventArgs> ProviderEnabled = delegate { };
		public event EventHandler<StatusChangedEventArgs> StatusChanged = delegate { };
		public const string DallenoLocationUpdate = "DallenoLocationUpdates";

		private SQLiteConnection _conn;
		protected LocationManager LocMgr;
		private bool _locationStarted { get; set; }
		private bool _isLogging { get; set; }
		private Guid _currentGroupId { get; set; }
		private Location _previousLocation { get; set; }
		private Location _previousLocation2 { get; set; }
        private Location _lastFailLocation { get; set; }
		private DateTime _lastSuccessTime { get; set; }
		/// <summary>
		/// True from the start or stop of a log until the first stored fix is flushed. While true
		/// the course filter is skipped and the first buffered fix is written at once.
		/// </summary>
		private bool _startNewLog = true;
		private Android.OS.PowerManager.WakeLock _previousWakeLock { get; set; }
		private List<Model.PositionModel> _dbBuffer { get; set; }
		/// <summary>
		/// With a size of 1, every stored position is written as soon as it is buffered.
		/// </summary>
		private int _maxDbBuffer = 1;
		/// <summary>
		/// Counts fixes since the service was created or logging last started. The first three are
		/// discarded.
		/// </summary>
		private int _skipLocation;

		[Obsolete]
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			_conn = GetDbConnection();
			//Setting sticky as we are a service that will be started and stopped as required.
			return StartCommandResult.Sticky;
		}

		public override IBinder OnBind(Intent intent)
		{
			LocationServiceBinder binder = new LocationServiceBinder(this);
			return binder;
		}

		protected SQLiteConnection GetDbConnection()
		{
			return new SQLiteConn().GetConnection();
		}

		public void StartLocationUpdates()
		{
			// First check our manager
			if (LocMgr == null)
			{
				LocMgr = global::Android.App.Application.Context.GetSystemService("location") as LocationManager;
			}



			// Register for location services
			var locationCriteria = new Criteria();

			locationCriteria.Accuracy = Accuracy.Fine;
			locationCriteria.PowerRequirement = Power.NoRequirement;

			// Requests fixes at most every 1000 ms with no minimum distance. A null looper
			// delivers callbacks on the calling thread's looper.
			LocMgr.RequestLocationUpdates(1000, 0, locationCriteria, this, null);

			// Set started flag
			_locationStarted = true;
		}

		public void StopLocationUpdates()
		{
			if (LocMgr != null)
			{
				LocMgr.RemoveUpdates(this);
				LocMgr = null;
				_locationStarted = false;
			}
		}

		public bool IsLogging()
		{
			return _isLogging;
		}

		public void StartLogging(Guid groupId)
		{
			_isLogging = true;
			_currentGroupId = groupId;
			_startNewLog = true;
            // Drops a fix held back from a previous log, so StopLogging cannot store it under the
            // new group.
            _lastFailLocation = null;

			//Check if location service is running
			StartLocationUpdates();

			_skipLocation = 0;
			//Show notification to ensure service runs in the background
			Notification notification = new Notification(Resource.Drawable.icon, "Logging service started in background");
			var notificationIntent = new Intent(this, typeof(MainActivity));
			var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);
			notification.SetLatestEventInfo(this, "Dalleno Logging", "Logging service is running in the background", pendingIntent);
			// A foreground notification (id 64) keeps the service running while logging.
			// StopLogging removes it with StopForeground(true).
			StartForeground(64, notification);

			//Purge DB
			PurgeDbBuffer();

			//Set to stay awake while logging
			if (_previousWakeLock != null)
			{
				_previousWakeLock.Release();
				_previousWakeLock = null;
			}
			Android.OS.PowerManager powerManager = (Android.OS.PowerManager)global::Android.App.Application.Context.GetSystemService("power");
			_previousWakeLock = powerManager.NewWakeLock(Android.OS.WakeLockFlags.Partial, "LoggingService");
			_previousWakeLock.Acquire();
		}

		public void StopLogging()
		{
			_isLogging = false;
			StopForeground(true);
			StartLocationUpdates();
            // The last fix dropped as on-course is stored on stop, so the log ends at the final
            // position reached.
            if(_lastFailLocation != null)
            {
                Location loc = _lastFailLocation;
                _dbBuffer.Add(new Model.PositionModel()
                {
                    CreatedTime = DateTimeUtil.ToDateTime(loc.Time),
                    GroupId = _currentGroupId,
                    Accuracy = loc.Accuracy,
                    Latitude = loc.Latitude,
                    Longitude = loc.Longitude
                });
                _lastFailLocation = null;
            }
			_startNewLog = true;
			PurgeDbBuffer();
			//Release wakelock
			if (_previousWakeLock != null)
			{
				_previousWakeLock.Release();
				_previousWakeLock = null;
			}
		}

		public GeoLocation ToGeoLocation(Location loc)
		{
			return new GeoLocation()
			{
				Longitude = loc.Longitude,
				Latitude = loc.Latitude,
				Accuracy = loc.Accuracy,
				Time = DateTimeUtil.ToDateTime(loc.Time),
				GroupId = _currentGroupId

			};
		}

		/// <summary>
		/// The buffer is cleared only after every insert and the commit succeed. If anything
		/// throws, the inserts are rolled back and the entries stay buffered for the next purge.
		/// </summary>
		public void PurgeDbBuffer()
		{
			try
			{
				if (_dbBuffer != null && _dbBuffer.Count > 0)
				{
					_conn.SaveTransactionPoint();
					foreach (var pos in _dbBuffer)
					{
						_conn.Insert(pos);
					}
					_conn.Commit();
					_dbBuffer.Clear();
				}
			}
			catch (Exception e)
			{
				_conn.Rollback();
				Console.WriteLine("Error while storing positions: " + e.Message);
			}
		}

		/// <summary>
		/// Only latitude and longitude are filled.
		/// </summary>
		public GeoLocation GetLastLocation()
		{
            if (_previousLocation == null)
                return null;
			return new GeoLocation()
			{
				Latitude = _previousLocation.Latitude,
				Longitude = _previousLocation.Longitude
			};
		}

        public double CalculateDistanceFromEstimate(Location prevLocation1, Location prevLocation2, Location nowLocation)
        {
            GeoLocation loc1 = new GeoLocation()
            {
                Latitude = prevLocation1.Latitude,
                Longitude = prevLocation1.Longitude
            };

            GeoLocation loc2 = new GeoLocation()
            {
                Latitude = prevLocation2.Latitude,
                Longitude = prevLocation2.Longitude
            };
            

            GeoLocation nowLoc = new GeoLocation()
            {
                Latitude = nowLocation.Latitude,
                Longitude = nowLocation.Longitude
            };

            return CalculateDistanceFromEstimate(loc1, loc2, nowLoc);
        }

		/// <summary>
		/// Returns the distance in meters of nowLocation from the line through the two earlier
		/// points. Longitude is fitted as a linear function of latitude. A NaN result returns 0.
		/// </summary>
		public double CalculateDistanceFromEstimate(GeoLocation prevLocation1, GeoLocation prevLocation2, GeoLocation nowLocation)
		{
			//Compute y = ax + b
			double lat1 = prevLocation1.Latitude;
			double lat2 = prevLocation2.Latitude;
			double lon1 = prevLocation1.Longitude;
			double lon2 = prevLocation2.Longitude;
			double nowLat = nowLocation.Latitude;
			double nowLon = nowLocation.Longitude;
			//Compute a
			double a = (lon2 - lon1) / (lat2 - lat1);
			//Compute b
			double b = lon1 - (lat1) * a;

			//Compute y
			double potentialLon = nowLat * a + b;

			//Check lat/lon extremes of the 2 previous known points
            //Potential longitude based on estimated line, or where the last speed estimate is pointing towards
			double estLat = nowLat;
			double estLon = potentialLon;

			GeoLocation farLoc = prevLocation1;
			GeoLocation nearLoc = prevLocation2;
			GeoLocation currentLoc = nowLocation;
			GeoLocation estLoc = new GeoLocation
			{
				Latitude = estLat,
				Longitude = estLon
			};

            // If the new point does not lie past the nearer point in latitude, the nearer point
            // serves as the on-line estimate and the older point becomes the triangle's vertex.
            if (nowLat <= lat2)
            {
                estLoc = nearLoc;
                nearLoc = farLoc;
            }


			//compute lengths
			//Opposite - distance between expected point and near point
			double opposite = estLoc.Distance(nearLoc, GeoDistanceUnit.Meters);
			//Adjacent - distance beween current point and near point
			double adjacent = currentLoc.Distance(nearLoc, GeoDistanceUnit.Meters);
			//Hypotenuse - distance between expected and current point
			double hypotenuse = currentLoc.Distance(estLoc, GeoDistanceUnit.Meters);

			//Use cos triangle to determine variables
			double theta = Math.Acos((opposite * opposite + adjacent * adjacent - hypotenuse * hypotenuse) / (2 * opposite * adjacent));
			// This is the perpendicular offset from the line. For example, adjacent 100 m at 30°
			// gives 50 m.
			double finalDistance = adjacent * Math.Sin(theta);

			if (!Double.IsNaN(finalDistance))
				return finalDistance;
            return 0; 
		}

		public void OnLocationChanged(Location location)
		{

			//BEGIN Smoothing accuracy of GPS data
			_skipLocation++;
			// The fourth fix is the first one used.
			if (_skipLocation <= 3)
			{
                return;
			}

			//Check for unreasonable speed
			if (_previousLocation != null)
			{
				var speed = ToGeoLocation(_previousLocation).Speed(ToGeoLocation(location), GeoSpeedUnit.Knot);
				// A too-fast fix is neither reported nor stored. It still becomes the previous
				// location, so the next speed check is measured from it.
				if (speed > Settings.MaxKtsSpeed)
				{
					_previousLocation = location;
					return;
				}
			}

            bool isRecord = true;

			// The filter needs two stored previous points and is skipped on the first fix of a
			// log.
			if (_previousLocation != null && _previousLocation2 != null && !_startNewLog)
            {

                double newEstimate = CalculateDistanceFromEstimate(_previousLocation2, _previousLocation, location);

                // A fix within LoggingAccuracy meters of the predicted line is dropped. The
                // exception is when LoggingInterval minutes have passed since the last kept fix;
                // then it is kept anyway.
                if (newEstimate < Settings.LoggingAccuracy &&
                    (System.DateTime.Now - _lastSuccessTime).TotalMinutes < Settings.LoggingInterval)
                {
                    // Kept so StopLogging can store the last dropped position.
                    _lastFailLocation = location;
                    isRecord = false;

                }
            }

			if (isRecord)
			{
				_lastSuccessTime = System.DateTime.Now;
			}
			else
			{
				location.Accuracy = float.NaN;
			}

			//END Smoothing accuracy of GPS data

			LocationChanged(this, new LocationChangedEventArgs(location));
			// Listeners were already notified of every fix that passed the speed check. Storage
			// happens only while logging.
			if (_isLogging)
			{
				if (_conn == null) _conn = GetDbConnection();
				if (_dbBuffer == null) _dbBuffer = new List<Model.PositionModel>();

				if (isRecord)
				{
					_dbBuffer.Add(new Model.PositionModel()
					{
						CreatedTime = DateTimeUtil.ToDateTime(location.Time),
						GroupId = _currentGroupId,
						Accuracy = location.Accuracy,
						Latitude = location.Latitude,
						Longitude = location.Longitude
					});
					// Only stored fixes advance the two points that define the course line; a fix
					// dropped before a stored one is no longer the last position.
					_previousLocation2 = _previousLocation;
					_previousLocation = location;
					_lastFailLocation = null;
				}
				// Flushes when the buffer is full, or on the first stored fix of a new log.
				if (_dbBuffer.Count >= _maxDbBuffer || (_startNewLog && _dbBuffer.Count > 0))
				{
					PurgeDbBuffer();
					_startNewLog = false;
				}
			}

		}

		public void OnProviderDisabled(string provider)
		{
			ProviderDisabled(this, new ProviderDisabledEventArgs(provider));
		}


		public void OnProviderEnabled(string provider)
		{
			ProviderEnabled(this, new ProviderEnabledEventArgs(provider));
		}


		public void OnStatusChanged(string provider, Availability status, Bundle extras)
		{
			StatusChanged(this, new StatusChangedEventArgs(provider, status, extras));
		}
	}
}
