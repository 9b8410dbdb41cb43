// Stand-in for Android.Content and Android.Content.Res / PM: contexts, intents and service binding.
using System;
using System.IO;

namespace Android.Content
{
	[Flags]
	public enum Bind
	{
		AutoCreate = 1
	}

	public class Context : Java.Lang.Object
	{
		public const string LocationService = "location";
		public const string PowerService = "power";
		public const string ConnectivityService = "connectivity";

		public Res.AssetManager Assets { get; } = new Res.AssetManager();
		public Java.IO.File FilesDir => new Java.IO.File(Emulator.DataDir);
		public ContentResolver ContentResolver { get; } = new ContentResolver();

		public Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case LocationService: return Emulator.LocationManager;
				case PowerService: return Emulator.PowerManager;
				case ConnectivityService: return Emulator.ConnectivityManager;
			}
			return null;
		}

		/// <summary>Starts the service on the main thread as Android does: one instance, then OnStartCommand.</summary>
		public ComponentName StartService(Intent service)
		{
			Emulator.Post(() => Emulator.StartService(service.Component)
				.OnStartCommand(service, App.StartCommandFlags.None, 1));
			return new ComponentName(this, service.Component);
		}

		/// <summary>Binds on the main thread: the binder from OnBind goes to OnServiceConnected.</summary>
		public bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			Emulator.Post(() =>
			{
				var instance = Emulator.StartService(service.Component);
				conn.OnServiceConnected(new ComponentName(this, service.Component), instance.OnBind(service));
			});
			return true;
		}

		public void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}

		/// <summary>Creates the activity on the main thread and runs its OnCreate; other intents go to the system.</summary>
		public void StartActivity(Intent intent)
		{
			Emulator.Post(() =>
			{
				if (intent.Component == null)
				{
					Emulator.Screen.Print("[system] " + intent.Action);
					return;
				}
				var activity = (App.Activity)Activator.CreateInstance(intent.Component);
				activity.Intent = intent;
				activity.Create();
			});
		}
	}

	public class Intent : Java.Lang.Object
	{
		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		public Intent(string action)
		{
			Action = action;
		}

		public string Action { get; }
		internal Type Component { get; }
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(Context context, Type type)
		{
			ClassName = type.FullName;
		}

		public string ClassName { get; }
	}

	public interface IServiceConnection
	{
		void OnServiceConnected(ComponentName name, OS.IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}

	public class ContentResolver : Java.Lang.Object
	{
	}
}

namespace Android.Content.Res
{
	/// <summary>The app's assets: the files of its Assets folder.</summary>
	public class AssetManager : Java.Lang.Object
	{
		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(Emulator.AssetsDir, fileName));
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400
	}
}
