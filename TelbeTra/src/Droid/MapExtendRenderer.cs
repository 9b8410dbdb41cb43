/*
 * Renders MapExtend on Android by subscribing to the element's polyline and clear events and
 * turning each batch of positions into a red polyline on the native Google map. Batches raised
 * before the native map exists are queued and drawn in OnMapReady. A clear empties both the queue
 * and the map.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TelbeTra.MapExtend), typeof(TelbeTra.Droid.MapExtendRenderer))]

namespace TelbeTra.Droid
{
	/// <summary>
	/// Draws the track that MapExtend raises as red polylines on the Google map, and clears it.
	/// What is raised before the map is ready is drawn once it is.
	/// </summary>
	public class MapExtendRenderer : MapRenderer
	{
		/// <summary>
		/// Each entry is one batch from OnPolylineChanged, kept in arrival order until the map is
		/// ready and then drawn in that order.
		/// </summary>
		private readonly List<IList<GeoLocation>> _pending = new List<IList<GeoLocation>>();

		public MapExtendRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
		{
			base.OnElementChanged(e);

			// Unsubscribing from the old element stops a replaced map from still drawing through
			// this renderer.
			if (e.OldElement is MapExtend oldMap)
			{
				oldMap.OnPolylineChanged -= OnPolylineChanged;
				oldMap.OnClearPolyline -= OnClearPolyline;
			}
			if (e.NewElement is MapExtend newMap)
			{
				newMap.OnPolylineChanged += OnPolylineChanged;
				newMap.OnClearPolyline += OnClearPolyline;
			}
		}

		protected override void OnMapReady(GoogleMap map)
		{
			base.OnMapReady(map);

			foreach (var positions in _pending)
			{
				Draw(positions);
			}
			_pending.Clear();
		}

		private void OnPolylineChanged(object sender, PolylineEventArgs e)
		{
			if (NativeMap == null)
			{
				_pending.Add(e.Positions);
				return;
			}
			Draw(e.Positions);
		}

		private void Draw(IList<GeoLocation> positions)
		{
			var options = new PolylineOptions();
			// Opaque red in ARGB; the cast needs unchecked because 0xFFFF0000 is larger than
			// int.MaxValue.
			options.InvokeColor(unchecked((int)0xFFFF0000));
			options.InvokeWidth(5);
			foreach (var position in positions)
			{
				options.Add(new LatLng(position.Latitude, position.Longitude));
			}
			NativeMap.AddPolyline(options);
		}

		private void OnClearPolyline(object sender, System.EventArgs e)
		{
			_pending.Clear();
			// GoogleMap.Clear removes every marker and shape on the map, not only the polylines
			// drawn here. NativeMap may still be null if no map exists yet.
			NativeMap?.Clear();
		}
	}
}
