/*
 * Reports whether the device has a network connection by asking Android's connectivity service for
 * its active network; shared code reaches it as IConnectivity through DependencyService.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Xamarin.Forms;

[assembly: Dependency(typeof(TelbeTra.Droid.Connectivity))]

namespace TelbeTra.Droid
{
	public class Connectivity : IConnectivity
	{
		/// <summary>
		/// True when the active network is connected.
		/// </summary>
		public bool IsInternetAvailable()
		{
			var manager = (ConnectivityManager)global::Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
			var network = manager.ActiveNetworkInfo;
			// ActiveNetworkInfo is null when no network is active, and that case counts as offline
			// instead of throwing.
			return network != null && network.IsConnected;
		}
	}
}
