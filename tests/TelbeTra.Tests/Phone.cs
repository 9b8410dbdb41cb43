using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TelbeTra.Tests
{
    /// <summary>
    /// Runs a test of the app on a new stand-in phone, in a process of its own as on a phone, with
    /// the stand-in server in that process. The test method calls Start: in the test
    /// runner it runs the same test again in the phone's process (once more for each restart, on
    /// the same data folder) and returns false; in the phone's process it boots the phone, launches
    /// the app from SplashActivity and returns true.
    /// </summary>
    public static class Phone
    {
        static string dataDir;

        /// <summary>In the test runner: what the phone's process printed, its screen and its server.</summary>
        [ThreadStatic]
        public static string[] Printed;

        /// <summary>Which start of the phone this process is: 0, then 1 after a restart.</summary>
        public static int Phase { get; private set; }

        public static bool Start(int restarts = 0, [CallerMemberName] string test = null)
        {
            if (dataDir != null)
            {
                StartServer();
                Emulator.Screen.Printed += Console.WriteLine;
                Emulator.Boot(dataDir);
                Emulator.Launch(typeof(App).Assembly);
                return true;
            }
            var type = new StackFrame(1).GetMethod().DeclaringType;
            var folder = Path.Combine(Path.GetTempPath(), "telbetra-phone-" + Guid.NewGuid().ToString("N"));
            for (int phase = 0; phase <= restarts; phase++)
            {
                var start = new ProcessStartInfo("dotnet")
                {
                    ArgumentList = { typeof(Phone).Assembly.Location, type.FullName, test, folder, phase.ToString() },
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (var process = Process.Start(start))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Printed = output.Split('\n');
                    Assert.True(process.ExitCode == 0, "On the phone (start " + phase + "):\n" + output + error.Result);
                }
            }
            Directory.Delete(folder, true);
            return false;
        }

        /// <summary>The stand-in server, in the phone's process, and the client pointed at it.</summary>
        static void StartServer()
        {
            var url = "http://127.0.0.1:" + LogbookServer.FreePort();
            new Thread(() => typeof(LogbookService.Logbook).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "--urls", url } }))
            {
                IsBackground = true
            }.Start();
            Environment.SetEnvironmentVariable("ApiHost", url + "/api/");
            using (var http = new HttpClient())
                for (var tries = 0; ; tries++)
                    try
                    {
                        http.GetAsync(url).Result.Dispose();
                        return;
                    }
                    catch (AggregateException) when (tries < 200)
                    {
                        Thread.Sleep(100);
                    }
        }

        /// <summary>The phone's process: runs the test named by the arguments.</summary>
        public static int Main(string[] args)
        {
            dataDir = args[2];
            Phase = int.Parse(args[3]);
            var type = typeof(Phone).Assembly.GetType(args[0]);
            try
            {
                type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
                return 1;
            }
        }

        public static void Do(Action action) => Emulator.Run(action);

        public static T Get<T>(Func<T> func) => Emulator.Run(func);

        public static void WaitFor(Func<bool> condition, string what)
        {
            Assert.True(Emulator.WaitFor(condition, 20000), "Timed out waiting for " + what);
        }

        public static Page WaitForPage(string title)
        {
            WaitFor(() => Touchscreen.VisiblePage?.Title == title, "the page " + title);
            return Get(() => Touchscreen.VisiblePage);
        }

        public static void Tap(string text) => Do(() => Touchscreen.Tap(text));

        /// <summary>Answers the pending dialog whose title or message holds the text.</summary>
        public static void Answer(string text, string button, string input = null)
        {
            var dialog = Emulator.Screen.WaitForDialog(text, 20000);
            Assert.True(dialog != null, "No dialog '" + text + "'");
            dialog.Answer(button, input);
        }

        public static T[] Rows<T>() where T : new() => Get(() => DbUtil.GetDb().Table<T>().ToArray());

        /// <summary>Logs in with the stand-in server's demo account and waits for the event types.</summary>
        public static void LogIn()
        {
            WaitForPage("Login");
            Do(() =>
            {
                Touchscreen.Type("Email", "demo@logbook.example");
                Touchscreen.Type("Password", "demo1234");
                Touchscreen.Tap("Sign In");
            });
            WaitForPage("DalleNo");
            WaitFor(() => DbUtil.GetDb().Table<Model.EventTypeModel>().Count() > 0, "the event types");
        }
    }
}
