// Stand-in for Xamarin.Forms' Android platform: Forms.Init and the platform services it installs
// (the main thread, timers, named sizes, the app's store), run on the Android stand-in.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static Context Context { get; private set; }
		public static bool IsInitialized { get; private set; }

		/// <summary>Installs the platform and registers the app's renderers and dependencies.</summary>
		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			Device.PlatformServices = new AndroidPlatformServices();
			// The idiom is always Phone in this stub, while Xamarin.Forms picks Phone or Tablet
			// from the device's screen.
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
			IsInitialized = true;
		}

		class SystemResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources()
			{
				return new ResourceDictionary();
			}
		}

		class AndroidPlatformServices : IPlatformServices
		{
			public bool IsInvokeRequired => !Emulator.IsMainThread;
			public string RuntimePlatform => Device.Android;
			/// <summary>
			/// Always Light here; Xamarin.Forms reads the system's night mode.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;

			public void BeginInvokeOnMainThread(Action action) => Emulator.Post(action);

			public Ticker CreateTicker() => new MainThreadTicker();

			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

			public string GetHash(string input) => GetMD5Hash(input);

			public string GetMD5Hash(string input)
			{
				var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}

			/// <summary>Android's text sizes in device-independent units.</summary>
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size)
				{
					case NamedSize.Micro: return 10;
					case NamedSize.Small: return 14;
					case NamedSize.Medium: return 17;
					case NamedSize.Large: return 22;
					case NamedSize.Title: return 24;
					case NamedSize.Subtitle: return 16;
					case NamedSize.Caption: return 12;
					case NamedSize.Body: return 16;
					default: return 14;
				}
			}

			public Color GetNamedColor(string name) => Color.Default;

			public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
			{
				using (var client = new HttpClient())
					return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
			}

			public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

			/// <summary>
			/// Only prints the address, where Xamarin.Forms starts an activity to view it.
			/// </summary>
			public void OpenUriAction(Uri uri) => Emulator.Screen.Print("[system] open " + uri);

			/// <summary>The callback runs on the main thread each interval until it returns false.</summary>
			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				timer = new Timer(_ => Emulator.Post(() =>
				{
					if (!callback())
						timer.Dispose();
				}), null, interval, interval);
			}

			public void QuitApplication() => Emulator.Screen.Print("[system] quit");

			/// <summary>No views are drawn here: text takes its characters' width at its font size.</summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
			{
				var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
				// Sizes come from text length (8 units a character, 20 high, within the
				// constraints) instead of measuring a native view as Xamarin.Forms does.
				var size = new Size(Math.Min(widthConstraint, text.Length * 8), Math.Min(heightConstraint, 20));
				return new SizeRequest(size);
			}
		}

		class MainThreadTicker : Ticker
		{
			Timer _timer;

			protected override void EnableTimer()
			{
				_timer = new Timer(_ => Emulator.Post(() => SendSignals()), null, 0, 16);
			}

			protected override void DisableTimer()
			{
				_timer?.Dispose();
				_timer = null;
			}
		}

		/// <summary>The app's store in its data folder.</summary>
		class AppStore : IIsolatedStorageFile
		{
			static string PathOf(string path) => System.IO.Path.Combine(Emulator.DataDir, "IsolatedStorage", path);

			public Task CreateDirectoryAsync(string path)
			{
				Directory.CreateDirectory(PathOf(path));
				return Task.CompletedTask;
			}

			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
			{
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(PathOf(path)));
				return Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
			}
		}
	}
}
