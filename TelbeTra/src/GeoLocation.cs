using System;
using System.Globalization;

namespace TelbeTra
{
	/// <summary>
	/// One position fix. Distances are great-circle distances on a spherical earth.
	/// </summary>
	public class GeoLocation
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Accuracy { get; set; }
		public Guid GroupId { get; set; }
		public DateTime Time { get; set; }

		/// <summary>
		/// False for fixes the location service passed on without storing them.
		/// </summary>
		public bool IsRecord { get; set; }

		/// <summary>
		/// "lat,lng" in the invariant culture, as events store it in LatLng.
		/// </summary>
		public override string ToString()
		{
			return Latitude.ToString(CultureInfo.InvariantCulture) + "," + Longitude.ToString(CultureInfo.InvariantCulture);
		}

		public double Distance(GeoLocation other, GeoDistanceUnit unit)
		{
			double lat1 = ToRadians(Latitude), lat2 = ToRadians(other.Latitude);
			double dLat = lat2 - lat1, dLon = ToRadians(other.Longitude - Longitude);
			double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			double angle = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

			switch (unit)
			{
				case GeoDistanceUnit.Meters: return angle * 6371000;
				case GeoDistanceUnit.Kilometers: return angle * 6371;
				case GeoDistanceUnit.NauticalMiles: return angle * 6371000 / 1852;
				default: return angle * 6371000 / 1609.344;
			}
		}

		/// <summary>
		/// The distance over the time between the two fixes; 0 when they were taken at the same time.
		/// </summary>
		public double Speed(GeoLocation other, GeoSpeedUnit unit)
		{
			double seconds = Math.Abs((other.Time - Time).TotalSeconds);
			if (seconds == 0)
				return 0;

			switch (unit)
			{
				case GeoSpeedUnit.MeterSecond: return Distance(other, GeoDistanceUnit.Meters) / seconds;
				case GeoSpeedUnit.KiloMeterHour: return Distance(other, GeoDistanceUnit.Kilometers) / (seconds / 3600);
				default: return Distance(other, GeoDistanceUnit.NauticalMiles) / (seconds / 3600);
			}
		}

		/// <summary>
		/// The course from the other fix to this one in degrees: north 0, east 90.
		/// </summary>
		public double Bearing(GeoLocation other)
		{
			double lat1 = ToRadians(other.Latitude), lat2 = ToRadians(Latitude);
			double dLon = ToRadians(Longitude - other.Longitude);
			double y = Math.Sin(dLon) * Math.Cos(lat2);
			double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
			return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
		}

		/// <summary>
		/// Mercator projection onto a width x height map of the world, north up.
		/// </summary>
		public PointF ConvertXY(int width, int height)
		{
			double x = (Longitude + 180) * width / 360;
			double mercator = Math.Log(Math.Tan(Math.PI / 4 + ToRadians(Latitude) / 2));
			double y = height / 2.0 - width * mercator / (2 * Math.PI);
			return new PointF(x, y);
		}

		static double ToRadians(double degrees)
		{
			return degrees * Math.PI / 180;
		}
	}
}
