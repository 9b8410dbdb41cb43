// Stand-in for Android.App: activities, services, the application context, dialogs and notifications.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
	}

	public class Application : Context
	{
		static readonly Application _context = new Application();

		public static Context Context => _context;
	}

	public class Activity : Context
	{
		public Intent Intent { get; internal set; }

		internal void Create()
		{
			// Only OnCreate runs, with a null bundle; Android goes on to call OnStart and
			// OnResume, which this stub does not have.
			OnCreate(null);
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}
	}

	public enum StartCommandResult
	{
		NotSticky = 2,
		Sticky = 1
	}

	[Flags]
	public enum StartCommandFlags
	{
		None = 0
	}

	public abstract class Service : Context
	{
		public virtual void OnCreate()
		{
		}

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			return StartCommandResult.Sticky;
		}

		public abstract IBinder OnBind(Intent intent);

		/// <summary>The notification shows on the screen while the service runs in the foreground.</summary>
		public void StartForeground(int id, Notification notification)
		{
			Emulator.Screen.Notification = notification;
			Emulator.Screen.Print("[notification] " + notification.ContentTitle + ": " + notification.ContentText);
		}

		public void StopForeground(bool removeNotification)
		{
			if (removeNotification && Emulator.Screen.Notification != null)
			{
				Emulator.Screen.Notification = null;
				Emulator.Screen.Print("[notification removed]");
			}
		}
	}

	public class Notification : Java.Lang.Object
	{
		public Notification(int icon, string tickerText)
		{
			Icon = icon;
			TickerText = tickerText;
		}

		public int Icon { get; }
		public string TickerText { get; }
		public string ContentTitle { get; private set; }
		public string ContentText { get; private set; }
		public PendingIntent ContentIntent { get; private set; }

		public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
		{
			ContentTitle = contentTitle;
			ContentText = contentText;
			ContentIntent = contentIntent;
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 0x8000000
	}

	public class PendingIntent : Java.Lang.Object
	{
		PendingIntent(Intent intent)
		{
			Intent = intent;
		}

		public Intent Intent { get; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			// The request code and flags are ignored and each call gives a new PendingIntent; on
			// Android they decide whether an existing matching PendingIntent is reused or, with
			// UpdateCurrent, updated.
			return new PendingIntent(intent);
		}
	}

	public class AlertDialog : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			string _title;
			string _positive;
			EventHandler<DialogClickEventArgs> _onPositive;

			public Builder(Context context)
			{
			}

			public Builder SetTitle(string title)
			{
				_title = title;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				_positive = text;
				_onPositive = handler;
				return this;
			}

			/// <summary>Shown as a pending dialog; the positive button runs its handler.</summary>
			public AlertDialog Show()
			{
				Emulator.Screen.Show(new Dialog(_title, null, new[] { _positive }, false,
					(button, text) => _onPositive?.Invoke(this, new DialogClickEventArgs(-1))));
				return new AlertDialog();
			}
		}
	}
}
