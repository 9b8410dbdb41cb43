/*
 * Starts the Forms app on Android: after the base activity is created, Forms, maps, user dialogs,
 * toasts and the location service manager are each initialised with this activity, and only then
 * is the App loaded.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Toasts.Forms.Plugin.Droid;

namespace TelbeTra.Droid
{
	/// <summary>
	/// Hosts the Xamarin.Forms app; started by SplashActivity and by the logging notification.
	/// </summary>
	[Activity(Label = "DalleNo", Icon = "@drawable/icon", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			global::Xamarin.Forms.Forms.Init(this, bundle);
			global::Xamarin.FormsMaps.Init(this, bundle);
			UserDialogs.Init(this);
			ToastNotificatorImplementation.Init(this);
			LocationServiceManager.Init(this);

			// Coming last, LoadApplication builds the App only after every service above has been
			// set up.
			LoadApplication(new App());
		}
	}
}
