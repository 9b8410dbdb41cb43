// Stand-in for Google Play services' maps on Android (Android.Gms.Maps): the MapView, the GoogleMap
// it hands out when ready, and the polylines drawn on it, which the device's side reads.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
	public interface IOnMapReadyCallback
	{
		void OnMapReady(GoogleMap googleMap);
	}

	public class MapView : Views.View
	{
		GoogleMap _map;

		public MapView(Context context) : base(context)
		{
		}

		/// <summary>The map comes to the callback on the main thread, as on Android.</summary>
		public void GetMapAsync(IOnMapReadyCallback callback)
		{
			Emulator.Post(() =>
			{
				if (_map == null)
					_map = new GoogleMap();
				callback.OnMapReady(_map);
			});
		}
	}

	public class GoogleMap : Java.Lang.Object
	{
		readonly List<Polyline> _polylines = new List<Polyline>();

		internal GoogleMap()
		{
		}

		/// <summary>What the map draws now, oldest first (the device's side reads it).</summary>
		public IReadOnlyList<Polyline> Polylines
		{
			get { lock (_polylines) return _polylines.ToArray(); }
		}

		public Polyline AddPolyline(PolylineOptions options)
		{
			var polyline = new Polyline(options.Points.ToArray(), options.Color, options.Width);
			lock (_polylines)
				_polylines.Add(polyline);
			return polyline;
		}

		public void Clear()
		{
			lock (_polylines)
				_polylines.Clear();
		}
	}
}

namespace Android.Gms.Maps.Model
{
	public class LatLng : Java.Lang.Object
	{
		public LatLng(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }

		public override string ToString()
		{
			return "lat/lng: (" + Latitude + "," + Longitude + ")";
		}
	}

	/// <summary>Android's defaults: black, 10 pixels wide.</summary>
	public class PolylineOptions : Java.Lang.Object
	{
		readonly List<LatLng> _points = new List<LatLng>();

		public IList<LatLng> Points => _points;
		public int Color { get; private set; } = unchecked((int)0xFF000000);
		public float Width { get; private set; } = 10;

		public PolylineOptions Add(LatLng point)
		{
			_points.Add(point);
			return this;
		}

		public PolylineOptions InvokeColor(int color)
		{
			Color = color;
			return this;
		}

		public PolylineOptions InvokeWidth(float width)
		{
			Width = width;
			return this;
		}
	}

	public class Polyline : Java.Lang.Object
	{
		internal Polyline(IList<LatLng> points, int color, float width)
		{
			Points = points;
			Color = color;
			Width = width;
		}

		public IList<LatLng> Points { get; }
		public int Color { get; }
		public float Width { get; }
	}
}
