// The phone's part of a run, on the stand-in Android: it boots the phone with the app's own data
// folder (the first argument), launches the app as the launcher does, and prints what the screen
// shows until it is stopped. Lines typed in are the user's touches and the device's events:
//   show | tap <text> | type <field> = <text> | pick <picker> = <choice> | answer <button> [= <text>]
//   link <url> | back | menu | fix <lat> <lng> [accuracy] | gps on|off | net on|off
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android;
using Xamarin.Forms.Platform.Android;

namespace TelbeTra.Example
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var dataDir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "telbetra-phone");
			Emulator.Screen.Printed += Console.WriteLine;
			Emulator.Boot(dataDir);
			Emulator.Launch(typeof(App).Assembly);

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				try
				{
					Emulator.Run(() => Do(line.Trim()));
				}
				catch (Exception e)
				{
					Console.WriteLine("? " + e.Message);
				}
			}
			Thread.Sleep(Timeout.Infinite);
		}

		static void Do(string line)
		{
			var verb = line.Split(' ')[0];
			var rest = line.Substring(verb.Length).Trim();
			var parts = rest.Split('=').Select(p => p.Trim()).ToArray();
			var numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (verb)
			{
				case "show":
					foreach (var text in Touchscreen.Describe())
						Console.WriteLine(text);
					break;
				case "tap": Touchscreen.Tap(rest); break;
				case "type": Touchscreen.Type(parts[0], parts.Length > 1 ? parts[1] : ""); break;
				case "pick": Touchscreen.Pick(parts[0], parts[1]); break;
				case "answer":
					var dialog = Emulator.Screen.Dialogs.LastOrDefault(d => d.Buttons.Contains(parts[0])) ?? throw new InvalidOperationException("No dialog with " + parts[0]);
					dialog.Answer(parts[0], parts.Length > 1 ? parts[1] : null);
					break;
				case "link": Touchscreen.OpenLink(rest); break;
				case "back": Touchscreen.Back(); break;
				case "menu": Touchscreen.OpenMenu(); break;
				case "fix":
					Emulator.FeedLocation(double.Parse(numbers[0], CultureInfo.InvariantCulture), double.Parse(numbers[1], CultureInfo.InvariantCulture),
						numbers.Length > 2 ? float.Parse(numbers[2], CultureInfo.InvariantCulture) : 5);
					break;
				case "gps": Emulator.SetGpsEnabled(rest == "on"); break;
				case "net": Emulator.IsNetworkConnected = rest == "on"; break;
				default: throw new ArgumentException("Unknown: " + verb);
			}
		}
	}
}
