// Stand-in for Xamarin.Forms.Maps' Android part: FormsMaps.Init and the MapRenderer that shows a
// Map in a Google MapView.
using System;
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
			OnMapReady(map);
		}

		protected virtual void OnMapReady(GoogleMap map)
		{
		}
	}
}
