/*
 * Account tests that act as the user on the emulated phone: they register, sign in, have event
 * types fetched and log out. After each step they check what the screen, the toolbar and the
 * stored rows show. Each test returns at once when Phone.Start returns false. Screen reads go
 * through Phone.Get, and actions go through Phone.Do or Phone's tap and answer helpers. LogFixes
 * starts the logger and feeds it fixes for the logout test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using TelbeTra.Model;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TelbeTra.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// True when any visible element of the shown page has this as its style id, text,
        /// placeholder, picker title or type name; so Shows("LoadingView") finds a view of that
        /// type or id.
        /// </summary>
        static bool Shows(string text) => Phone.Get(() => Touchscreen.Find<Element>(text) != null);

        static string[] Toolbar() => Phone.Get(() => Touchscreen.ToolbarItems.Select(t => t.Text).ToArray());

        /// <summary>
        /// Single throws unless the System table holds exactly one row, which every assertion on
        /// the account relies on.
        /// </summary>
        static SystemModel Row() => Phone.Rows<SystemModel>().Single();

        /// <summary>Starts the logger and feeds fixes 22 m and 10 s apart on a straight course.</summary>
        internal static void LogFixes(int count)
        {
            // Requires a logged-in main page, since it taps the logger's prompt and answers the
            // segment dialog.
            Phone.Tap("Touch to start logger");
            Phone.Answer("Start New Logbook Segment", "Yes");
            // The notification shows that the logger runs; fixes are fed only after it appears.
            Phone.WaitFor(() => Emulator.Screen.Notification != null, "the logger");
            for (int i = 0; i < count; i++)
                Emulator.FeedLocation(52.1 + 0.0002 * i, 4.3, 5, DateTime.Now.AddSeconds(10 * (i - count)));
            // An empty Phone.Do, used as a round trip through Phone before the caller checks the
            // stored fixes.
            Phone.Do(() => { });
        }

        [Fact]
        public void ARegistrationActivatesThePhoneAndARefusedOneShowsTheServersMessage()
        {
            if (!Phone.Start())
                return;
            Phone.WaitForPage("Login");
            Phone.Tap("No account? Register");
            Phone.WaitForPage("Register");
            Phone.Do(() =>
            {
                Touchscreen.Type("First Name", "Ann");
                Touchscreen.Type("Last Name", "Sailor");
                Touchscreen.Type("Email", "demo@logbook.example");
                Touchscreen.Type("Password", "secret1");
                Touchscreen.Tap("Register");
            });
            // The first address is one the server already has, so its refusal text must show, and
            // the loading view must be gone.
            Phone.WaitFor(() => Shows("Email is already registered : Email"), "the server's message");
            Assert.False(Shows("LoadingView"));
            Phone.Do(() =>
            {
                // A new address each run: "N" formats the Guid as 32 hex digits without hyphens,
                // so the server cannot know it.
                Touchscreen.Type("Email", "ann" + Guid.NewGuid().ToString("N") + "@example.org");
                Touchscreen.Tap("Register");
            });
            // Reaching DalleNo with Map in the toolbar is the activated state; the stored key must
            // match the one the web service client holds.
            Phone.WaitForPage("DalleNo");
            Assert.Contains("Map", Toolbar());
            Assert.True(Row().IsActivated);
            Assert.Equal(Row().ActivationKey, WebService.Api.ActivationKey);
        }

        [Fact]
        public void LoggingInStoresTheYachtAndAWrongPasswordKeepsTheLoginPage()
        {
            if (!Phone.Start())
                return;
            Phone.WaitForPage("Login");
            Phone.Do(() =>
            {
                Touchscreen.Type("Email", "demo@logbook.example");
                // A wrong password must show the error view, clear the loading view and leave the
                // row not activated.
                Touchscreen.Type("Password", "wrong");
                Touchscreen.Tap("Sign In");
            });
            Phone.WaitFor(() => Shows("ErrorText"), "the sign-in error");
            Assert.False(Shows("LoadingView"));
            Assert.False(Row().IsActivated);
            // The yacht's details arrive after the login itself, so Mmsi is awaited before the row
            // is compared.
            Phone.LogIn();
            Assert.Contains("Map", Toolbar());
            Phone.WaitFor(() => Row().Mmsi != null, "the yacht");
            var system = Row();
            Assert.Equal(("Sea Breeze", "PD1234", "244123456"), (system.YachtName, system.CallSign, system.Mmsi));
            Assert.Equal(system.ActivationKey, WebService.Api.ActivationKey);
        }

        [Fact]
        public void EventTypesAreFetchedOnceAndARefusedFetchLogsOut()
        {
            // The body runs in phases picked by Phone.Phase: 0 logs in and checks the fetch, 1
            // checks that no fetch happens and sets up a refusal, and the last phase checks the
            // refusal.
            if (!Phone.Start(restarts: 2))
                return;
            // ToArray copies the screen's lines before they are searched for the fetch toast.
            bool fetched() => Emulator.Screen.Lines.ToArray().Any(l => l.StartsWith("[toast] Fetching Event Type"));
            if (Phone.Phase == 0)
            {
                Phone.LogIn();
                Assert.True(fetched());
                Phone.WaitFor(() => Emulator.Screen.Toasts.Count == 0, "the toast to hide");
                var types = Phone.Rows<EventTypeModel>();
                // Types in the M2M folder must not be stored; the tuples compare every field the
                // app keeps for two types.
                Assert.DoesNotContain(types, t => t.Folder == "M2M");
                var fuel = types.Single(t => t.ResourceId == "/General/Fuel Added");
                Assert.Equal(("Number", "General", "", (double?)0, (double?)2000, "L", 8, "Fuel Added"),
                    (fuel.DataType, fuel.Folder, fuel.Choices, fuel.Min, fuel.Max, fuel.UnitSymbol, fuel.SortOrder, fuel.ShortName));
                var sails = types.Single(t => t.ResourceId == "/General/Sail Configuration");
                Assert.Equal(("Choice", "Full Sail,Reefed,Genoa Only,Main Only,Spinnaker,Bare Poles"), (sails.DataType, sails.Choices));
                return;
            }
            // From phase 1 on, the app starts already logged in and lands on DalleNo.
            Phone.WaitForPage("DalleNo");
            if (Phone.Phase == 1)
            {
                Assert.False(fetched());
                Phone.Do(() =>
                {
                    // With the types gone and a key the server refuses, the next start must fetch
                    // the types and be turned away.
                    var db = DbUtil.GetDb();
                    db.DeleteAll<EventTypeModel>();
                    db.Execute("UPDATE System SET ActivationKey = ?", "refused");
                });
                return;
            }
            // The refused fetch shows a dialog, then logs out: the key is cleared and Map leaves
            // the toolbar.
            Assert.True(fetched());
            Phone.Answer("Event Retrieval Failed", "OK");
            Phone.WaitForPage("Login");
            Assert.Null(Row().ActivationKey);
            Assert.DoesNotContain("Map", Toolbar());
        }

        [Fact]
        public void LoggingOutWipesTheLogAndStopsTheLoggerOnlyOnYes()
        {
            if (!Phone.Start())
                return;
            Phone.LogIn();
            // Two fixes are stored and the last one, on course, is held back until the logger stops.
            LogFixes(6);
            // After logging out and in again, the last assertion expects ENGINE IS OFF to show
            // once more.
            Phone.Tap("ENGINE IS OFF");
            // An empty weather row, so the wipe on logout can be checked for that table too.
            Phone.Do(() => DbUtil.GetDb().Insert(new WeatherModel()));
            var sentOnMain = new List<bool>();
            // sentOnMain is both the subscriber and the record: each Logout message adds whether
            // it arrived on the main thread.
            Phone.Do(() => MessagingCenter.Subscribe<LogoutMessage>(sentOnMain, "Logout", m => sentOnMain.Add(Emulator.IsMainThread)));
            // Opens the menu, taps Logout and answers the confirmation; the empty Phone.Do is a
            // round trip after the answer.
            void logOut(string answer)
            {
                Phone.Do(() =>
                {
                    Touchscreen.OpenMenu();
                    Touchscreen.Tap("Logout");
                });
                Phone.Answer("Confirm Logout", answer);
                Phone.Do(() => { });
            }
            // Answering No must leave the account, both stored fixes and the logger's notification
            // in place.
            logOut("No");
            Assert.True(Row().IsActivated);
            Assert.Equal(2, Phone.Rows<PositionModel>().Length);
            Assert.NotNull(Emulator.Screen.Notification);
            logOut("Yes");
            Phone.WaitForPage("Login");
            // Exactly one Logout message, sent on the main thread.
            Assert.Equal(new[] { true }, sentOnMain);
            Assert.Null(Row().ActivationKey);
            Assert.Empty(Phone.Rows<PositionModel>());
            Assert.Empty(Phone.Rows<EventModel>());
            Assert.Empty(Phone.Rows<EventTypeModel>());
            Assert.Empty(Phone.Rows<WeatherModel>());
            // Logging out also empties the position cache, removes the notification and releases
            // the wake lock.
            Assert.Equal(0, Phone.Get(PositionCache.GetRecordCount));
            Assert.Null(Emulator.Screen.Notification);
            Assert.Null(Android.OS.PowerManager.Held);
            Assert.DoesNotContain("Map", Toolbar());
            Phone.LogIn();
            // A fresh login starts with the logger and the engine both off.
            Assert.True(Shows("LOGGER IS OFF") && Shows("ENGINE IS OFF"));
        }
    }
}
