// Stand-in for Xamarin.Forms.Maps' Android part: FormsMaps.Init and the MapRenderer that shows a
// Map in a Google MapView.
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Gms.Maps;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Map), typeof(MapRenderer))]

namespace Xamarin
{
	public static class FormsMaps
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			// Registered here too, in case Forms.Init ran before this assembly was loaded.
			Forms.Internals.Registrar.Registered.Register(typeof(Map), typeof(MapRenderer));
			IsInitialized = true;
		}
	}
}

namespace Xamarin.Forms.Maps.Android
{
	public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
	{
		static readonly ConditionalWeakTable<Map, GoogleMap> _shown = new ConditionalWeakTable<Map, GoogleMap>();

		/// <summary>The Google map a shown Map is drawn on, once ready; else null (the device's side reads it).</summary>
		public static GoogleMap GoogleMapOf(Map map) => _shown.TryGetValue(map, out var googleMap) ? googleMap : null;

		public MapRenderer(Context context) : base(context)
		{
		}

		/// <summary>The Google map, once the MapView has handed it over.</summary>
		protected GoogleMap NativeMap { get; private set; }

		protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null || Control != null)
				return;
			if (!FormsMaps.IsInitialized)
				throw new InvalidOperationException("Call Xamarin.FormsMaps.Init(activity, bundle) before using a Map");
			var mapView = new MapView(Context);
			SetNativeControl(mapView);
			mapView.GetMapAsync(this);
		}

		void IOnMapReadyCallback.OnMapReady(GoogleMap map)
		{
			NativeMap = map;
			_shown.AddOrUpdate(Element, map);
			OnMapReady(map);
		}

		protected virtual void OnMapReady(GoogleMap map)
		{
		}
	}
}
