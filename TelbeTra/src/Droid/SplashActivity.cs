/*
 * Launcher activity with the splash theme that immediately starts MainActivity. NoHistory keeps it
 * off the back stack, so pressing back from MainActivity does not return to the splash screen.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using System.Diagnostics;
using Android.Locations;
using Android.Media;
using Android.Runtime;
using Xamarin.Forms;
using SQLite;
using Activity = Android.App.Activity;

namespace TelbeTra.Droid
{
	[Activity(Theme = "@style/Theme.Splash"
		, MainLauncher = true
		, NoHistory = true)]
	public class SplashActivity : Activity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			StartActivity(typeof(MainActivity));
		}

	}
}
