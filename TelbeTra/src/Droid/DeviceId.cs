/*
 * Returns the Android id from the secure settings as the device's identifier, registered so shared
 * code finds it as IDeviceId through DependencyService.
 */
using Xamarin.Forms;

[assembly: Dependency(typeof(TelbeTra.Droid.DeviceId))]

namespace TelbeTra.Droid
{
	/// <summary>
	/// The device's Android id.
	/// </summary>
	public class DeviceId : IDeviceId
	{
		public string GetDeviceId()
		{
			return global::Android.Provider.Settings.Secure.GetString(global::Android.App.Application.Context.ContentResolver,
				global::Android.Provider.Settings.Secure.AndroidId);
		}
	}
}
