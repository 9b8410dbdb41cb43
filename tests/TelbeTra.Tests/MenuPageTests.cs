/*
 * Tests the pages reached from the side menu of the app's MasterDetailPage: settings, emergency
 * call texts and portal web pages. Menu opens the menu and taps an item in a single phone action.
 * FontOf reads a menu entry's label size, which the tests expect to be 22 for the page being shown
 * and 16 otherwise. Html, Web and Lines read what the current page displays.
 */
using System;
using System.Linq;
using TelbeTra.Model;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TelbeTra.Tests
{
    public class MenuPageTests
    {
        static void Menu(string item) => Phone.Do(() =>
        {
            Touchscreen.OpenMenu();
            Touchscreen.Tap(item);
        });

        static MasterDetailPage Root() => (MasterDetailPage)Application.Current.MainPage;

        static double FontOf(string frame) => Phone.Get(() => ((Label)Root().Master.FindByName<Frame>(frame).Content).FontSize);

        static string Html() => Phone.Get(() => ((HtmlWebViewSource)Touchscreen.Find<WebView>("WebView").Source).Html);

        /// <summary>
        /// Takes the one described line that begins with two spaces and (web), and drops those 8
        /// characters to leave the address.
        /// </summary>
        static string Web() => Phone.Get(() => Touchscreen.Describe().Single(l => l.StartsWith("  (web) ")).Substring(8));

        static string[] Lines() => Phone.Get(() => Touchscreen.Describe().ToArray());

        [Fact]
        public void SettingsStoresAChangedValueThatTheAppThenReads()
        {
            if (!Phone.Start())
                return;
            Phone.WaitForPage("Login");
            var changes = 0;
            // Counts OnSettingsChanged events, one per answered dialog. Three are expected,
            // including the dialog whose text is not a number.
            Phone.Do(() => Settings.OnSettingsChanged += (s, e) => changes++);
            Menu("Settings");
            Phone.WaitForPage("Settings");
            Assert.Equal(22, FontOf("SettingsMenu"));
            Assert.Contains("  - Upload Frequency | Events and positions are uploaded this often | 30 | s", Lines());
            Phone.Tap("Upload Frequency");
            // The third argument is the text typed into the dialog.
            Phone.Answer("Upload Frequency", "Save", "45");
            Phone.Tap("Photo Quality");
            Phone.Answer("Photo Quality", "Best");
            // Not a number: the stored value stays.
            Phone.Tap("Data Purging");
            Phone.Answer("Data Purging", "Save", "soon");
            Phone.WaitFor(() => changes == 3, "the settings to reload");
            // Settings exposes the stored values: 45 seconds, Best, and purging days left at 2.
            Assert.Equal((45, PhotoQuality.Best, 2), Phone.Get(() => (Settings.UploaderSecond, Settings.PhotoQuality, Settings.PurgingDays)));
            var system = Phone.Rows<SystemModel>().Single();
            Assert.Equal((45, (int)PhotoQuality.Best, 2), (system.UploadFrequency, system.PhotoQuality, system.DataPurging));
            Assert.Contains("  - Upload Frequency | Events and positions are uploaded this often | 45 | s", Lines());
            Assert.Contains("  - Photo Quality | Size of the photos logged | Best", Lines());
        }

        [Fact]
        public void EmergencyCallsTellTheYachtAndItsPositionOnlyWithAFix()
        {
            if (!Phone.Start())
                return;
            Phone.LogIn();
            // Waits for the yacht's Mmsi to be filled in after login, then clears it, so the call
            // text shows its placeholder instead.
            Phone.WaitFor(() => Phone.Rows<SystemModel>().Single().Mmsi != null, "the yacht");
            Phone.Do(() => DbUtil.GetDb().Execute("UPDATE System SET Mmsi = NULL"));
            Menu("Emergency");
            Phone.WaitForPage("Mayday");
            Assert.Equal(22, FontOf("EmergencyMenu"));
            var mayday = Html();
            Assert.Contains("THIS IS Sea Breeze, Sea Breeze", mayday);
            Assert.Contains("CALL SIGN Papa Delta One Two Three Four (PD1234), MMSI (Yacht MMSI)", mayday);
            // Without a fix, the position item is hidden and its placeholder is left unreplaced.
            Assert.Contains("<li style=\"display: none;\">MY POSITION IS LATITUDE $YACHT_POS_LATITUDE", mayday);
            Phone.Tap("Alphabet");
            Phone.WaitForPage("Alphabet");
            Assert.Contains("<td>X</td><td>X-Ray</td>", Html());
            Phone.Do(Touchscreen.Back);
            Phone.WaitForPage("DalleNo");

            // After fixes are logged, the position the locator reports must appear verbatim in the
            // Pan-Pan text as visible list items.
            AccountTests.LogFixes(4);
            var fix = Phone.Get(() => DependencyService.Get<IGeoLocator>().GetLastLocation());
            Menu("Emergency");
            Phone.WaitForPage("Mayday");
            Phone.Tap("Pan-Pan");
            Phone.WaitForPage("Pan-Pan");
            var panpan = Html();
            Assert.Contains("<li style=\"display: list-item;\">MY POSITION IS LATITUDE " + fix.Latitude + "</li>", panpan);
            Assert.Contains("<li style=\"display: list-item;\">LONGITUDE " + fix.Longitude + "</li>", panpan);
        }

        [Fact]
        public void PortalPagesOpenOnlyWhenActivatedAndBackStepsTheirHistory()
        {
            if (!Phone.Start())
                return;
            Phone.WaitForPage("Login");
            // Before login, none of the portal items opens a page. The menu stays shown and the
            // Logbook entry keeps the smaller font.
            foreach (var item in new[] { "Logbook", "Manual Library", "Yacht Specification" })
                Menu(item);
            Assert.Equal("Menu", Phone.Get(() => Touchscreen.VisiblePage.Title));
            Assert.Equal(16, FontOf("LogbookMenu"));
            Phone.Do(() => Root().IsPresented = false);

            Phone.LogIn();
            // Appending "+/" puts characters into the key that need percent-escaping, which the
            // expected address checks through Uri.EscapeDataString.
            var key = Phone.Rows<SystemModel>().Single().ActivationKey + "+/";
            Phone.Do(() => DbUtil.GetDb().Execute("UPDATE System SET ActivationKey = ?", key));
            foreach (var (item, path, frame) in new[] { ("Logbook", "Logbook", "LogbookMenu"),
                ("Manual Library", "Manual", "ManualMenu"), ("Yacht Specification", "YachtSpecs", "YachtSpecsMenu") })
            {
                Menu(item);
                Phone.WaitForPage(item);
                Assert.Equal("https://yachtportal.example/Mobile/" + path + "?blws=" + Uri.EscapeDataString(key), Web());
                Assert.Equal(22, FontOf(frame));
            }
            var specs = Web();
            // After following a link, the first Back returns to the specs address. A second Back
            // leaves both the address and the page unchanged.
            Phone.Do(() => Touchscreen.OpenLink("https://yachtportal.example/Mobile/YachtSpecs/Engine"));
            Phone.Do(Touchscreen.Back);
            Assert.Equal(specs, Web());
            Phone.Do(Touchscreen.Back);
            Assert.Equal(specs, Web());
            Assert.Equal("Yacht Specification", Phone.Get(() => Touchscreen.VisiblePage.Title));
        }
    }
}
