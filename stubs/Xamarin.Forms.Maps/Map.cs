// Stand-in for Xamarin.Forms.Maps' shared part: the Map view, the region it shows (MapSpan),
// positions and distances.
using System;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms.Maps
{
	public class Map : View
	{
		public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);
		public static readonly BindableProperty HasScrollEnabledProperty = BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);
		public static readonly BindableProperty HasZoomEnabledProperty = BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

		MapSpan _visibleRegion;

		public bool IsShowingUser
		{
			get { return (bool)GetValue(IsShowingUserProperty); }
			set { SetValue(IsShowingUserProperty, value); }
		}

		public bool HasScrollEnabled
		{
			get { return (bool)GetValue(HasScrollEnabledProperty); }
			set { SetValue(HasScrollEnabledProperty, value); }
		}

		public bool HasZoomEnabled
		{
			get { return (bool)GetValue(HasZoomEnabledProperty); }
			set { SetValue(HasZoomEnabledProperty, value); }
		}

		/// <summary>The region the map was last moved to; null until it is moved.</summary>
		public MapSpan VisibleRegion
		{
			get { return _visibleRegion; }
			private set
			{
				_visibleRegion = value;
				OnPropertyChanged();
			}
		}

		public void MoveToRegion(MapSpan mapSpan)
		{
			if (mapSpan == null)
				throw new ArgumentNullException(nameof(mapSpan));
			VisibleRegion = mapSpan;
		}

		/// <summary>What the map shows: its centre and the lines drawn on its Google map, with the last point.</summary>
		public override string ToString()
		{
			var lines = Android.MapRenderer.GoogleMapOf(this)?.Polylines;
			var last = lines?.LastOrDefault()?.Points.LastOrDefault();
			return "(map) centre " + (VisibleRegion == null ? "none" : LatLng(VisibleRegion.Center.Latitude, VisibleRegion.Center.Longitude))
				+ "; " + (lines?.Count ?? 0) + " lines" + (last == null ? "" : ", last " + LatLng(last.Latitude, last.Longitude));
		}

		static string LatLng(double latitude, double longitude)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:0.####},{1:0.####}", latitude, longitude);
		}
	}

	/// <summary>A region: its centre and the degrees of latitude and longitude it spans.</summary>
	public sealed class MapSpan
	{
		/// <summary>Kilometres along a meridian per degree of latitude (mean Earth radius 6371 km).</summary>
		const double KilometersPerDegree = 6371 * Math.PI / 180;

		public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
		{
			Center = center;
			LatitudeDegrees = Math.Min(Math.Abs(latitudeDegrees), 180);
			LongitudeDegrees = Math.Min(Math.Abs(longitudeDegrees), 360);
			Radius = Distance.FromKilometers(LatitudeDegrees / 2 * KilometersPerDegree);
		}

		public Position Center { get; }
		public double LatitudeDegrees { get; }
		public double LongitudeDegrees { get; }
		public Distance Radius { get; private set; }

		/// <summary>The span covers the radius on each side of the centre; a degree of longitude
		/// shrinks with the cosine of the latitude.</summary>
		public static MapSpan FromCenterAndRadius(Position center, Distance radius)
		{
			var latitudeDegrees = 2 * radius.Kilometers / KilometersPerDegree;
			var cos = Math.Cos(center.Latitude * Math.PI / 180);
			var longitudeDegrees = cos < 1e-9 ? 360 : latitudeDegrees / cos;
			return new MapSpan(center, latitudeDegrees, longitudeDegrees) { Radius = radius };
		}

		public override string ToString()
		{
			return Center + " ±" + Radius.Kilometers + " km";
		}
	}

	public struct Position
	{
		/// <summary>Latitude is clamped to ±90°, longitude wrapped into -180°..180°.</summary>
		public Position(double latitude, double longitude)
		{
			Latitude = Math.Min(Math.Max(latitude, -90), 90);
			Longitude = longitude < -180 || longitude > 180 ? ((longitude + 180) % 360 + 360) % 360 - 180 : longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }

		public override string ToString()
		{
			return "(" + Latitude + ", " + Longitude + ")";
		}
	}

	public struct Distance
	{
		Distance(double meters)
		{
			Meters = meters;
		}

		public double Meters { get; }
		public double Kilometers => Meters / 1000;

		public static Distance FromMeters(double meters) => new Distance(meters);

		public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
	}
}
