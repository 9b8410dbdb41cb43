// Stand-in for an Android phone: the device's and the user's side of the Android stand-in.
// It owns the app's main thread (the main looper), its data folder, the location provider, the
// GPS and network switches, the camera and gallery, and the screen's dialogs, toasts and
// notification, which a test or the person running the example reads and answers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Android
{
	public static class Emulator
	{
		static BlockingCollection<Action> _queue;
		static Thread _mainThread;

		/// <summary>The app's own data folder: its files folder, and its pictures.</summary>
		public static string DataDir { get; private set; }
		public static string AssetsDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");
		public static string AndroidId { get; private set; }
		public static bool IsGpsEnabled { get; private set; } = true;
		public static bool IsNetworkConnected { get; set; } = true;
		public static readonly Screen Screen = new Screen();
		public static readonly List<string> Logcat = new List<string>();
		internal static readonly Dictionary<Type, App.Service> Services = new Dictionary<Type, App.Service>();
		internal static readonly Locations.LocationManager LocationManager = new Locations.LocationManager();
		internal static readonly OS.PowerManager PowerManager = new OS.PowerManager();
		internal static readonly Net.ConnectivityManager ConnectivityManager = new Net.ConnectivityManager();

		public static bool IsMainThread => Thread.CurrentThread == _mainThread;

		/// <summary>Powers the phone on with the app installed in dataDir: starts the main thread.</summary>
		public static void Boot(string dataDir)
		{
			DataDir = Path.GetFullPath(dataDir);
			Directory.CreateDirectory(DataDir);
			var idFile = Path.Combine(DataDir, ".android_id");
			if (!File.Exists(idFile))
				File.WriteAllText(idFile, Guid.NewGuid().ToString("N").Substring(0, 16));
			AndroidId = File.ReadAllText(idFile);
			_queue = new BlockingCollection<Action>();
			var started = new ManualResetEventSlim();
			_mainThread = new Thread(() =>
			{
				SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext());
				started.Set();
				foreach (var action in _queue.GetConsumingEnumerable())
					action();
			}) { Name = "main", IsBackground = true };
			_mainThread.Start();
			started.Wait();
		}

		/// <summary>Starts the app as the launcher does: its MainLauncher activity.</summary>
		public static void Launch(Assembly app)
		{
			var launcher = app.GetTypes().First(t => t.GetCustomAttribute<App.ActivityAttribute>()?.MainLauncher == true);
			App.Application.Context.StartActivity(launcher);
		}

		public static void Post(Action action)
		{
			_queue.Add(action);
		}

		/// <summary>Runs the function on the main thread and waits for its result.</summary>
		public static T Run<T>(Func<T> func)
		{
			if (IsMainThread)
				return func();
			T result = default(T);
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try { result = func(); }
					catch (Exception e) { error = e; }
					done.Set();
				});
				done.Wait();
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		public static void Run(Action action)
		{
			Run(() => { action(); return true; });
		}

		/// <summary>Waits until the condition, checked on the main thread, holds.</summary>
		public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			while (!Run(condition))
			{
				if (DateTime.UtcNow > end)
					return false;
				Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>Feeds a fix as Android's test location provider does.</summary>
		public static void FeedLocation(double latitude, double longitude, float accuracy = 5, DateTime? time = null)
		{
			var location = new Locations.Location(Locations.LocationManager.GpsProvider)
			{
				Latitude = latitude,
				Longitude = longitude,
				Accuracy = accuracy,
				Time = new DateTimeOffset((time ?? DateTime.Now).ToUniversalTime()).ToUnixTimeMilliseconds()
			};
			LocationManager.SetTestProviderLocation(Locations.LocationManager.GpsProvider, location);
		}

		public static void SetGpsEnabled(bool enabled)
		{
			IsGpsEnabled = enabled;
			LocationManager.SetTestProviderEnabled(Locations.LocationManager.GpsProvider, enabled);
		}

		/// <summary>The user's side of the camera or the gallery: a pending dialog answered with a file.</summary>
		public static Dialog PickPicture(string source, Action<string> onPicked)
		{
			return Screen.Show(new Dialog(source, "Hand the " + source.ToLowerInvariant() + " a picture file", new[] { "OK", "Cancel" }, true,
				(button, path) => onPicked(button == "OK" ? path : null)));
		}

		internal static App.Service StartService(Type type)
		{
			if (!Services.TryGetValue(type, out var service))
			{
				service = (App.Service)Activator.CreateInstance(type);
				Services[type] = service;
				service.OnCreate();
			}
			return service;
		}

		class LooperSynchronizationContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Emulator.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => Emulator.Run(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}
	}

	/// <summary>What the screen shows besides the app's own views: dialogs, toasts, the notification.</summary>
	public class Screen
	{
		readonly List<Dialog> _dialogs = new List<Dialog>();

		/// <summary>Each line of what the screen shows, as it is shown.</summary>
		public event Action<string> Printed;
		public readonly List<string> Lines = new List<string>();
		public readonly List<string> Toasts = new List<string>();
		public App.Notification Notification { get; internal set; }

		public void Print(string line)
		{
			lock (Lines)
				Lines.Add(line);
			Printed?.Invoke(line);
		}

		public Dialog[] Dialogs
		{
			get { lock (_dialogs) return _dialogs.ToArray(); }
		}

		public Dialog Show(Dialog dialog)
		{
			lock (_dialogs)
				_dialogs.Add(dialog);
			dialog.Screen = this;
			Print("[dialog] " + dialog);
			return dialog;
		}

		internal void Dismiss(Dialog dialog)
		{
			lock (_dialogs)
				_dialogs.Remove(dialog);
		}

		/// <summary>Waits for a pending dialog whose title or message holds the text.</summary>
		public Dialog WaitForDialog(string text, int timeoutMs = 10000)
		{
			Dialog found = null;
			Emulator.WaitFor(() => (found = Dialogs.FirstOrDefault(d => (d.Title ?? "").Contains(text) || (d.Message ?? "").Contains(text))) != null, timeoutMs);
			return found;
		}
	}

	/// <summary>A pending dialog: an alert, an action sheet, a prompt, or the camera or gallery.</summary>
	public class Dialog
	{
		readonly Action<string, string> _onAnswer;
		internal Screen Screen;

		public Dialog(string title, string message, string[] buttons, bool hasInput, Action<string, string> onAnswer)
		{
			Title = title;
			Message = message;
			Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToArray();
			HasInput = hasInput;
			_onAnswer = onAnswer;
		}

		public string Title { get; }
		public string Message { get; }
		public string[] Buttons { get; }
		public bool HasInput { get; }

		/// <summary>The user's answer: the button pressed, and the text typed where there is an input.</summary>
		public void Answer(string button, string text = null)
		{
			if (!Buttons.Contains(button))
				throw new ArgumentException("No button '" + button + "' on " + this);
			Screen.Dismiss(this);
			Screen.Print("[answer] " + button + (text != null ? " \"" + text + "\"" : ""));
			Emulator.Post(() => _onAnswer(button, text));
		}

		public override string ToString()
		{
			return Title + (string.IsNullOrEmpty(Message) ? "" : ": " + Message) + (HasInput ? " [input]" : "")
				+ " " + string.Join(" ", Buttons.Select(b => "[" + b + "]"));
		}
	}
}
