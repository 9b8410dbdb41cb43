// Stand-in for the small Android namespaces the app names: Util (logcat), Provider (settings),
// Net (connectivity), Views, Runtime and Media.
using System;

namespace Android.Util
{
	public static class Log
	{
		public static int Debug(string tag, string msg)
		{
			lock (Emulator.Logcat)
				Emulator.Logcat.Add("D/" + tag + ": " + msg);
			return 0;
		}
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

		public static class Secure
		{
			public const string AndroidId = "android_id";

			public static string GetString(Content.ContentResolver resolver, string name)
			{
				return name == AndroidId ? Emulator.AndroidId : null;
			}
		}
	}
}

namespace Android.Net
{
	public class ConnectivityManager : Java.Lang.Object
	{
		/// <summary>Null when the device has no network, as on Android.</summary>
		public NetworkInfo ActiveNetworkInfo => Emulator.IsNetworkConnected ? new NetworkInfo() : null;
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected => Emulator.IsNetworkConnected;
	}
}

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public View(Content.Context context)
		{
			Context = context;
		}

		public Content.Context Context { get; }
	}
}

namespace Android.Runtime
{
	/// <summary>Names the app's generated Resource class.</summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName)
		{
			FullName = fullName;
		}

		public string FullName { get; }
		public bool IsApplication { get; set; }
	}
}

namespace Android.Media
{
	internal static class MediaNamespace
	{
	}
}
