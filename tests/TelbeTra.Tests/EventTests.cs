/*
 * Event tests on the emulated phone, built on Trip, which logs in, starts the logger, feeds fixes
 * and adds events or photos as the user does. Trip.Start must come first in any test that reads
 * Trip.Main or Trip.List, since Start sets Main from the page shown after login. Each test returns
 * at once when Phone.Start returns false. Then it checks the stored EventModel rows, the main
 * page's event list and the pages and dialogs the app shows.
 */
using System;
using System.IO;
using System.Linq;
using Android;
using SkiaSharp;
using TelbeTra.Model;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TelbeTra.Tests
{
    /// <summary>A trip on the phone: logged in, the logger on, events and photos added as the user does.</summary>
    static class Trip
    {
        /// <summary>
        /// Set by Start and read by List; null until Start has run.
        /// </summary>
        public static MainPage Main;

        /// <summary>Logs in (uploads every uploadSeconds), starts the logger with a new segment and feeds
        /// fixes, of which the first three are skipped.</summary>
        public static void Start(int uploadSeconds = 30, int fixes = 6)
        {
            Phone.WaitForPage("Login");
            // The upload frequency is written before the login, so the logged-in app uses it.
            Phone.Do(() => DbUtil.GetDb().Execute("update System set UploadFrequency = ?", uploadSeconds));
            Phone.LogIn();
            Main = Phone.Get(() => (MainPage)Touchscreen.VisiblePage);
            Phone.Tap("LoggerImage");
            Phone.Answer("Start New Logbook Segment", "Yes");
            // The held wake lock shows that the logger has started.
            Phone.WaitFor(() => Android.OS.PowerManager.Held?.IsHeld == true, "the logger");
            for (int i = 0; i < fixes; i++)
                Emulator.FeedLocation(52.1 + 0.0005 * i, 4.26 + 0.0005 * (i % 2), 5, DateTime.Now.AddSeconds(-60 + 10 * i));
            // Start expects all but the first three fixes to be cached: 6 fixes give 3 records,
            // and Math.Max gives 0 for 0 to 3 fixes.
            Phone.WaitFor(() => PositionCache.GetRecordCount() == Math.Max(0, fixes - 3), "the positions");
        }

        /// <summary>
        /// A string, so it compares directly with an event row's LatLng.
        /// </summary>
        public static string Latest => Phone.Get(() => PositionCache.GetGroupLatestLocation()?.ToString());

        public static EventData[] List => Phone.Get(() => Main.Events.ToArray());

        /// <summary>
        /// A null value leaves the entry as the page set it; an empty string types an empty text.
        /// </summary>
        public static void AddEvent(string type, string value)
        {
            Phone.Tap("New Event");
            Phone.WaitForPage("New Event");
            Phone.Do(() => Touchscreen.Pick("Choose Event Type", type));
            if (value != null)
                Phone.Do(() => Touchscreen.Type("Describe the event", value));
            Phone.Tap("Add Event");
            Phone.WaitForPage("DalleNo");
        }

        /// <summary>Hands the camera or the gallery a new JPEG of 64x48 pixels; its path.</summary>
        public static string Photo(string choice, string source, string answer = "OK")
        {
            // A fresh file name in the data folder, holding a blank 64x48 bitmap encoded as JPEG
            // at quality 90.
            var path = Path.Combine(Emulator.DataDir, Guid.NewGuid() + ".jpg");
            using (var bitmap = new SKBitmap(64, 48))
            using (var jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
                File.WriteAllBytes(path, jpeg.ToArray());
            Phone.Tap("Photo");
            Phone.Answer("Upload Photo", choice);
            // The source's dialog gets the answer and the photo's path, as the camera or gallery
            // would hand it back.
            Phone.Answer(source, answer, path);
            return path;
        }

        /// <summary>
        /// Null when no row has this id; throws if several have it.
        /// </summary>
        public static EventModel Row(string resourceId) => Phone.Rows<EventModel>().SingleOrDefault(e => e.ResourceId == resourceId);

        public static string[] Sheet(string row)
        {
            Phone.Tap(row);
            // Opens the row's action sheet and returns its buttons for the test to compare.
            return Emulator.Screen.WaitForDialog("Modify Event", 20000).Buttons;
        }
    }

    public class EventTests
    {
        const string Fuel = "/General/Fuel Added";

        [Fact]
        public void AnEventAddedOnTheNewEventPageIsStoredAndListedFirst()
        {
            if (!Phone.Start())
                return;
            Trip.Start();
            Phone.Tap("New Event");
            Phone.WaitForPage("New Event");
            // The picker lists the event types in this order, and Add Event stays disabled until
            // one is picked.
            Assert.Equal(new[] { "Note", "Fuel Added", "Engine Hours", "Sail Configuration", "Other Event" },
                Phone.Get(() => Touchscreen.Find<Picker>("Choose Event Type").Items.ToArray()));
            Assert.False(Phone.Get(() => Touchscreen.Find<Button>("Add Event").IsEnabled));
            Phone.Do(() => Touchscreen.Pick("Choose Event Type", "Fuel Added"));
            // A number type gives a numeric keyboard and shows its unit label, here L.
            Assert.Equal(Keyboard.Numeric, Phone.Get(() => Touchscreen.Find<Entry>("Describe the event").Keyboard));
            Assert.NotNull(Phone.Get(() => Touchscreen.Find<Label>("L")));
            Phone.Do(() => Touchscreen.Type("Describe the event", "45"));
            Phone.Tap("Add Event");
            Phone.WaitForPage("DalleNo");
            var row = Trip.Row(Fuel);
            Assert.Equal("45", row.Value);
            Assert.Equal(Trip.Latest, row.LatLng);
            // The list shows the value with its unit: "45" and "L" give "45L".
            Assert.Equal(new[] { "Fuel Added", "45L" }, new[] { Trip.List[0].EventName, Trip.List[0].EventDetails });
        }

        [Fact]
        public void TheInputFollowsTheTypeAndButtonsActOnlyWhileLogging()
        {
            if (!Phone.Start())
                return;
            Phone.WaitForPage("Login");
            Phone.LogIn();
            // Before the logger starts, these buttons do nothing: the page stays DalleNo and no
            // dialog opens.
            foreach (var button in new[] { "New Event", "Photo", "Weather" })
                Phone.Tap(button);
            Assert.Equal("DalleNo", Phone.Get(() => Touchscreen.VisiblePage.Title));
            Assert.Empty(Emulator.Screen.Dialogs);
            Phone.Tap("LoggerImage");
            Phone.Answer("Start New Logbook Segment", "Yes");
            // Without a fix the events have no location; a choice starts on its first one, an empty number is 0.
            Trip.AddEvent("Sail Configuration", null);
            Trip.AddEvent("Engine Hours", "");
            // The choice defaulted to its first option and the empty number was stored as 0.
            Assert.Equal(new[] { "Full Sail", "0" }, new[] { Trip.Row("/General/Sail Configuration").Value, Trip.Row("/General/Engine Hours").Value });
            Assert.Null(Trip.Row("/General/Engine Hours").LatLng);
            // Cancelling after typing must store nothing, so the count must not change.
            var count = Phone.Rows<EventModel>().Length;
            Phone.Tap("New Event");
            Phone.WaitForPage("New Event");
            Phone.Do(() => Touchscreen.Pick("Choose Event Type", "Note"));
            Assert.Equal(Keyboard.Default, Phone.Get(() => Touchscreen.Find<Entry>("Describe the event").Keyboard));
            Phone.Do(() => Touchscreen.Type("Describe the event", "cancelled"));
            Phone.Tap("Cancel");
            Phone.WaitForPage("DalleNo");
            Assert.Equal(count, Phone.Rows<EventModel>().Length);
        }

        [Fact]
        public void AnEventIsEditedAndDeletedFromTheList()
        {
            if (!Phone.Start())
                return;
            Trip.Start();
            Trip.AddEvent("Fuel Added", "45");
            // A typed event's sheet offers editing; a photo's sheet offers only deletion.
            Assert.Equal(new[] { "Edit Event", "Delete Event", "Cancel" }, Trip.Sheet("Fuel Added"));
            Phone.Answer("Modify Event", "Edit Event");
            Phone.WaitForPage("New Event");
            // In edit mode the type is fixed, and the entry starts with the stored value.
            Assert.False(Phone.Get(() => Touchscreen.Find<Picker>("Fuel Added").IsEnabled));
            Assert.Equal("45", Phone.Get(() => Touchscreen.Find<Entry>("Describe the event").Text));
            Phone.Do(() => Touchscreen.Type("Describe the event", "50"));
            Phone.Tap("Modify Event");
            Phone.WaitForPage("DalleNo");
            Assert.Equal("50", Trip.Row(Fuel).Value);
            Assert.Equal("50L", Trip.List[0].EventDetails);
            Trip.Sheet("Fuel Added");
            Phone.Answer("Modify Event", "Delete Event");
            Phone.Answer("Confirm Deletion?", "No");
            Trip.Sheet("Fuel Added");
            Phone.Answer("Modify Event", "Delete Event");
            Phone.Answer("Confirm Deletion?", "Yes");
            // Deletion is soft: the row stays with DeletedTime set, and the event leaves the list.
            Phone.WaitFor(() => Trip.Row(Fuel).DeletedTime != null, "the deletion");
            Assert.DoesNotContain("Fuel Added", Trip.List.Select(e => e.EventName));
        }

        [Fact]
        public void APhotoFromTheCameraIsScaledAndListedWithItsThumbnail()
        {
            if (!Phone.Start())
                return;
            Trip.Start();
            var listChangedOffMain = false;
            // Records whether the events list ever changes off the main thread.
            Phone.Do(() => Trip.Main.Events.CollectionChanged += (s, e) => listChangedOffMain |= !Emulator.IsMainThread);
            Trip.Photo("Take Photo", "Camera");
            Phone.WaitFor(() => Trip.Row(Constants.ImageEventId) != null, "the photo");
            var row = Trip.Row(Constants.ImageEventId);
            using (var photo = SKBitmap.Decode(row.MediaPath))
                Assert.Equal(new[] { 32, 24 }, new[] { photo.Width, photo.Height });
            Assert.Equal(Trip.Latest, row.LatLng);
            Phone.WaitFor(() => Trip.List[0].EventName == "Photo", "the photo listed");
            Assert.NotNull(Trip.List[0].Image);
            Assert.False(listChangedOffMain);
        }

        [Fact]
        public void PhotoQualityCancelledPicksAndAPhotoOnlyDeleted()
        {
            if (!Phone.Start())
                return;
            Trip.Start(fixes: 0);
            Phone.Do(() =>
            {
                // Reload makes the app read the changed quality; at Low the 64-wide photo is
                // stored 16 wide.
                DbUtil.GetDb().Execute("update System set PhotoQuality = ?", (int)PhotoQuality.Low);
                Settings.Reload();
            });
            // One pick cancelled at the sheet and one at the camera, so only the gallery photo may
            // be stored, as the Single check requires.
            Phone.Tap("Photo");
            Phone.Answer("Upload Photo", "Cancel");
            Trip.Photo("Take Photo", "Camera", "Cancel");
            Trip.Photo("Choose From Gallery", "Gallery");
            Phone.WaitFor(() => Trip.Row(Constants.ImageEventId) != null, "the photo");
            var row = Trip.Row(Constants.ImageEventId);
            using (var photo = SKBitmap.Decode(row.MediaPath))
                Assert.Equal(16, photo.Width);
            Assert.Single(Phone.Rows<EventModel>(), e => e.IsMedia);
            // The photo's row is tapped by its media path, one of the row's string properties.
            Assert.Equal(new[] { "Delete Event", "Cancel" }, Trip.Sheet(row.MediaPath));
            Phone.Answer("Modify Event", "Cancel");
            Phone.Tap("Log On");
            Assert.Empty(Emulator.Screen.Dialogs);
        }

        [Fact]
        public void TheWeatherPageLogsAnEnvironmentalValue()
        {
            if (!Phone.Start())
                return;
            Trip.Start();
            Phone.Tap("Weather");
            Phone.WaitForPage("Weather");
            // The weather table's first section lists these readings; tapping one opens New Event
            // with that type fixed.
            Assert.Equal(new[] { "Wind Direction", "Wind Speed", "Air Pressure", "Air Temperature", "Sea State" },
                Phone.Get(() => Touchscreen.Find<TableView>("TableView").Root[0].Cast<TextCell>().Select(c => c.Text).ToArray()));
            Phone.Tap("Wind Speed");
            Phone.WaitForPage("New Event");
            Assert.False(Phone.Get(() => Touchscreen.Find<Picker>("Wind Speed").IsEnabled));
            Phone.Do(() => Touchscreen.Type("Describe the event", "12"));
            Phone.Tap("Add Event");
            Phone.WaitForPage("Weather");
            // The table row shows the stored value with its unit, 12 as "12kn".
            Assert.NotNull(Phone.Get(() => Touchscreen.Describe().FirstOrDefault(l => l.Contains("Wind Speed | 12kn"))));
            Assert.Equal("12", Trip.Row("/Environmental/Wind Speed").Value);
            // Back pops the weather page, and the new reading is first on the main list.
            Phone.Do(Touchscreen.Back);
            Phone.WaitForPage("DalleNo");
            Assert.Equal("Wind Speed", Trip.List[0].EventName);
        }
    }
}
