/*
 * End-to-end tests of the logger on an emulated phone. They feed GPS fixes through Emulator, drive
 * the UI through Phone and Touchscreen, and check the stored database rows, the PositionCache
 * group and the main page's state. Each phone test ends quietly, without failing, when Phone.Start
 * returns false. At, Fix, StartLogging and Track are shared helpers that other test classes also
 * import. Fix takes its time base from the static start, so seconds fed by different tests are
 * offsets from the same moment.
 */
using System;
using System.Linq;
using Android;
using Android.OS;
using Syncfusion.SfChart.XForms;
using TelbeTra.Droid;
using TelbeTra.Model;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TelbeTra.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Null until the first Fix in the process, and unchanged after that.
        /// </summary>
        static DateTime? start;

        /// <summary>A point north and east metres from 52°N 4°E.</summary>
        internal static GeoLocation At(double north, double east) =>
            new GeoLocation { Latitude = 52 + north / 111195, Longitude = 4 + east / 68458 };

        /// <summary>Feeds a fix at the point, taken the seconds after the first fix fed, and waits until the
        /// app has handled it, as a fix a second apart is.</summary>
        internal static void Fix(double north, double east, int second)
        {
            // The time base is set 20 seconds before the first call, so second 20 of the first
            // test lands at about the time of that call.
            start = start ?? DateTime.Now.AddSeconds(-20);
            var at = At(north, east);
            Emulator.FeedLocation(at.Latitude, at.Longitude, 5, start.Value.AddSeconds(second));
            Phone.Do(() => { });
            Phone.Do(() => { });
        }

        /// <summary>Logs in, starts the logger on a new segment and feeds the three fixes it skips.</summary>
        internal static MainPage StartLogging()
        {
            Phone.LogIn();
            Phone.Tap("LOGGER IS OFF");
            Phone.Answer("Start New Logbook Segment", "Yes");
            Phone.WaitFor(() => Emulator.Screen.Notification != null, "the logging notification");
            // The fixes at 0, 50 and 100 m north, at seconds 0, 10 and 20, are the three skipped
            // fixes, so no position row exists when this returns.
            for (int i = 0; i < 3; i++)
                Fix(50 * i, 0, 10 * i);
            return Phone.Get(() => (MainPage)Touchscreen.VisiblePage);
        }

        /// <summary>Feeds A and B (stored), one too fast, D on the course line (passed on only) and E (stored).</summary>
        internal static void Track()
        {
            // Fixes at seconds 30, 40, 41, 50 and 60. The one at second 41 is 50 m north of the
            // fix before it, only one second later, which makes it the too-fast fix.
            Fix(150, 0, 30);
            Fix(200, 20, 40);
            Fix(250, 20, 41);
            Fix(350, 40, 50);
            Fix(400, 80, 60);
        }

        static bool Shows(string text) => Phone.Get(() => Touchscreen.Find<Label>(text) != null);

        /// <summary>
        /// Keeps the part of each ResourceId after the last '/', in table row order.
        /// </summary>
        static string[] EventIds() => Phone.Rows<EventModel>().Select(e => e.ResourceId.Split('/').Last()).ToArray();

        [Fact]
        public void TheLoggerStoresTheFilteredFixesOfANewSegment()
        {
            // A false result from Phone.Start ends the test without failing it.
            if (!Phone.Start())
                return;
            var page = StartLogging();
            Assert.True(Shows("LOGGER IS ON"));
            Assert.All(new[] { page.AddEventButtonState, page.CameraButtonState, page.WeatherButtonState }, s => Assert.Equal(ButtonState.Active, s));
            Phone.WaitFor(() => PowerManager.Held != null, "the wake lock");
            // Both events are logged before any fix is kept, which is why none of them has a
            // LatLng yet.
            Assert.Equal(new[] { "Log On", "Start Log Segment" }, EventIds());
            Assert.All(Phone.Rows<EventModel>(), e => Assert.Null(e.LatLng));

            Track();
            var rows = Phone.Rows<PositionModel>();
            // Only A, B and E become rows. The start fixes, the too-fast fix and D are absent, and
            // locations are compared by their string form.
            Assert.Equal(new[] { At(150, 0), At(200, 20), At(400, 80) }.Select(l => l.ToString()), rows.Select(r => r.GetLatLng()));
            Assert.All(rows, r => Assert.Equal(PositionCache.CurrentGroupId, r.GroupId));
            // The cache also holds D, flagged as not a record, so it has four entries against the
            // table's three rows.
            Assert.Equal(new[] { true, true, false, true }, PositionCache.GetGroupLocation().Select(l => l.IsRecord));
            // The events, logged without a position, take the first stored fix's position once
            // that fix arrives.
            Assert.All(Phone.Rows<EventModel>(), e => Assert.Equal(At(150, 0).ToString(), e.LatLng));

            // The fix dropped before the last stored one is not stored when the logger stops.
            Phone.Tap("LOGGER IS ON");
            Phone.Answer("Close Segment", "No");
            Assert.Equal(3, Phone.Rows<PositionModel>().Length);
        }

        [Fact]
        public void TheLoggerStopsAtTheLastFixAndClosesTheSegment()
        {
            if (!Phone.Start())
                return;
            StartLogging();
            Track();
            // A sixth fix at second 70 makes (450, 100) the last fix when the logger stops.
            Fix(450, 100, 70);
            var group = PositionCache.CurrentGroupId;
            Phone.Tap("LOGGER IS ON");
            Phone.Answer("Close Segment", "Yes");
            // Closing with Yes moves PositionCache to a new group. Waiting for that change makes
            // sure the close has finished before the checks run.
            Phone.WaitFor(() => PositionCache.CurrentGroupId != group, "a new group");
            Assert.True(Shows("LOGGER IS OFF"));
            Assert.Null(Emulator.Screen.Notification);
            Assert.Null(PowerManager.Held);
            Assert.Equal(At(450, 100).ToString(), Phone.Rows<PositionModel>().Last().GetLatLng());
            // Skip(2) passes over the Log On and Start Log Segment events that StartLogging
            // created.
            Assert.Equal(new[] { "Log Off", "Stop Log Segment" }, EventIds().Skip(2));
            Assert.All(Phone.Rows<EventModel>().Skip(2), e => Assert.Equal(At(450, 100).ToString(), e.LatLng));
            // With the logger off, this fix adds no row. The count of 4 is the three Track rows
            // plus the one at (450, 100).
            Fix(500, 200, 80);
            Assert.Equal(4, Phone.Rows<PositionModel>().Length);

            // After GPS is turned off, the test answers the app's request to enable it with OK.
            Emulator.SetGpsEnabled(false);
            Phone.Answer("enable GPS", "OK");
        }

        [Fact]
        public void TheEngineButtonLogsStartAndStopAtTheLatestPosition()
        {
            if (!Phone.Start())
                return;
            StartLogging();
            Track();
            Phone.Tap("ENGINE IS OFF");
            Assert.True(Shows("ENGINE IS ON"));
            Phone.Tap("ENGINE IS ON");
            Assert.True(Shows("ENGINE IS OFF"));
            Assert.Equal(new[] { "Engine Started", "Engine Stopped" }, EventIds().Skip(2));
            // Both engine events take At(400, 80), the last fix that Track stored.
            Assert.All(Phone.Rows<EventModel>().Skip(2), e => Assert.Equal(At(400, 80).ToString(), e.LatLng));
        }

        [Fact]
        public void ARestartResumesTheLoggerAndTheEngineWithoutNewEvents()
        {
            // The body runs in phases. Phase 0 starts logging and the engine, then returns; the
            // later phase checks the state after the app restarts.
            if (!Phone.Start(restarts: 1))
                return;
            if (Phone.Phase == 0)
            {
                StartLogging();
                Phone.Tap("ENGINE IS OFF");
                return;
            }
            Phone.WaitForPage("DalleNo");
            Assert.True(Shows("LOGGER IS ON") && Shows("ENGINE IS ON"));
            Phone.WaitFor(() => Emulator.Screen.Notification != null && PowerManager.Held != null, "the logging service");
            // After the restart, four fixes give exactly one row, in the current group, and no
            // second set of start events appears.
            for (int i = 0; i < 4; i++)
                Fix(50 * i, 0, 10 * i);
            Assert.Equal(PositionCache.CurrentGroupId, Phone.Rows<PositionModel>().Single().GroupId);
            Assert.Equal(new[] { "Log On", "Start Log Segment", "Engine Started" }, EventIds());
        }

        [Fact]
        public void EachFixUpdatesTheStatisticsTheGraphsAndTheMiniMap()
        {
            if (!Phone.Start())
                return;
            var page = StartLogging();
            // The start is set 65 minutes back, which the title checked at the end shows as 1h 5m.
            page.LogStartTime = DateTime.Now.AddMinutes(-65);
            Phone.Tap("ENGINE IS OFF");
            Track();
            Assert.StartsWith("3 positions logged, ", page.LocationStatus);
            Func<double, double> r = v => Math.Round(v, 1);
            // There is one chart point per stored fix, each rounded to one decimal before
            // comparing. With so few fixes, the recent series matches the overall one.
            Assert.Equal(new[] { 10.5, 29.4, 12.4 }, page.OverallData.Select(p => r(p.YValue)));
            Assert.Equal(page.OverallData.Select(p => p.YValue), page.RecentData.Select(p => p.YValue));
            Assert.Equal(new[] { 10.5, 10.5 }, page.MinData.Select(p => r(p.YValue)));
            Assert.Equal(new[] { 19.9, 17.4 }, page.AverageData.Select(p => r(p.YValue)));
            Assert.Equal(new[] { 29.4, 29.4 }, page.MaxData.Select(p => r(p.YValue)));
            // The overall and recent statistics must agree on all six values. The two distances
            // are compared to two decimals, the rest to one.
            foreach (var s in new[] { page.OverallStats, page.RecentStats })
                Assert.Equal(new[] { 29.4, 10.5, 17.4, 0.17, 38.7, 0.16 },
                    new[] { r(s.MaxSpeedVal), r(s.MinSpeedVal), r(s.AverageSpeedVal), Math.Round(s.DistanceVal, 2), r(s.HeadingVal), Math.Round(s.CrowDistanceVal, 2) });
            Assert.All(Phone.Rows<EventModel>(), e => Assert.False(string.IsNullOrEmpty(e.LatLng)));
            var track = MapRenderer.GoogleMapOf(page.Map).Polylines;
            Assert.Equal(3, track.Count);
            // The last polyline ends at E, and the mini map is centred on E's longitude.
            Assert.Equal(At(400, 80).Latitude, track.Last().Points.Last().Latitude);
            Assert.Equal(At(400, 80).Longitude, page.Map.VisibleRegion.Center.Longitude);

            Phone.Tap("Touch here to show details");
            Assert.NotNull(Phone.Get(() => Touchscreen.Find<MapExtend>("MapExtend")));
            // First sets the minimum to 5, then clears it with an empty entry. Each time, both
            // charts must show the change and the System row must hold the text entered.
            foreach (var min in new[] { "5", "" })
            {
                Phone.Tap("SfChart");
                Phone.Answer("Change Y-Axis Range", "Change Min");
                Phone.Answer("Minumum range", "Update", min);
                // An empty entry gives a null axis Minimum.
                Phone.WaitFor(() => Touchscreen.Views.OfType<SfChart>().Count(c => ((NumericalAxis)c.SecondaryAxis).Minimum == (min == "" ? null : 5)) == 2, "the charts' range");
                Assert.Equal(min, Phone.Rows<SystemModel>().Single().MinYAxis);
            }
            Phone.Tap("Touch here to hide details");
            // Hiding the details removes every chart.
            Assert.Empty(Phone.Get(() => Touchscreen.Views.OfType<SfChart>().ToArray()));
            Assert.True(Emulator.WaitFor(() => Touchscreen.Find<Label>("SINCE LOG START (1h 5m)") != null, 40000), "the log-start title");
        }

        [Fact]
        public void SegmentsFollowTheAnswersAndTheSettings()
        {
            if (!Phone.Start())
                return;
            Phone.LogIn();
            var page = Phone.Get(() => (MainPage)Touchscreen.VisiblePage);
            var group = PositionCache.CurrentGroupId;
            // Becomes true if any change to the Events list is raised off the main thread. It is
            // asserted false further down.
            var listChangedOffMain = false;
            Phone.Do(() => page.Events.CollectionChanged += (s, e) => listChangedOffMain |= !Emulator.IsMainThread);
            Phone.Tap("LOGGER IS OFF");
            // Answering No keeps the current group, which is checked unchanged after the stop
            // below.
            Phone.Answer("Start New Logbook Segment", "No");
            Phone.WaitFor(() => Emulator.Screen.Notification != null, "the logging notification");
            for (int i = 0; i < 3; i++)
                Fix(50 * i, 0, 10 * i);
            Track();
            Assert.NotEmpty(page.MinData);
            Phone.Tap("LOGGER IS ON");
            Phone.Answer("Close Segment", "No");
            Phone.Tap("LOGGER IS OFF");
            // Tapping start again clears the mini map's track even before the question is
            // answered.
            Assert.Empty(MapRenderer.GoogleMapOf(page.Map).Polylines);
            Assert.Equal(group, PositionCache.CurrentGroupId);
            Phone.Answer("Start New Logbook Segment", "Yes");
            Phone.WaitFor(() => Emulator.Screen.Notification != null, "the logging notification");
            Assert.NotEqual(group, PositionCache.CurrentGroupId);
            // Starting a new segment empties all five chart series.
            Assert.Empty(new[] { page.OverallData, page.RecentData, page.MinData, page.AverageData, page.MaxData }.SelectMany(d => d));
            Assert.False(listChangedOffMain);

            // CloseSegment is set to AlwaysClose and Settings reloaded. After that, both the stop
            // and the start change the group without showing any dialog.
            Phone.Do(() =>
            {
                var system = DbUtil.GetDb().Table<SystemModel>().Single();
                system.CloseSegment = (int)StopSegmentAction.AlwaysClose;
                DbUtil.GetDb().Update(system);
                Settings.Reload();
            });
            group = PositionCache.CurrentGroupId;
            Phone.Tap("LOGGER IS ON");
            Assert.NotEqual(group, PositionCache.CurrentGroupId);
            group = PositionCache.CurrentGroupId;
            Phone.Tap("LOGGER IS OFF");
            Assert.NotEqual(group, PositionCache.CurrentGroupId);
            Assert.Empty(Emulator.Screen.Dialogs);
            // Starting without a new segment and stopping without closing log only Log On and Log
            // Off. The segment events appear only when a segment is started or closed.
            Assert.Equal(new[] { "Log On", "Log Off", "Log On", "Start Log Segment", "Log Off", "Stop Log Segment", "Log On", "Start Log Segment" }, EventIds());
        }

        [Fact]
        public void AFixOnCourseIsStoredOnceTheLoggingIntervalHasPassed()
        {
            if (!Phone.Start())
                return;
            Phone.WaitForPage("Login");
            Phone.Do(() =>
            {
                // With LoggingInterval at 0, each fix on the straight northward course is due at
                // once, so all three become rows and records.
                DbUtil.GetDb().Execute("UPDATE System SET LoggingInterval = 0");
                Settings.Reload();
            });
            StartLogging();
            Fix(150, 0, 30);
            Fix(200, 0, 40);
            Fix(250, 0, 50);
            Assert.Equal(3, Phone.Rows<PositionModel>().Length);
            Assert.All(PositionCache.GetGroupLocation(), l => Assert.True(l.IsRecord));
        }

        [Fact]
        public void TheDistanceFromTheCourseIsTheOffsetAcrossTheLineThroughTheLastTwoFixes()
        {
            // Pure geometry on LocationService, with no phone involved.
            var service = new LocationService();
            Func<GeoLocation, GeoLocation, GeoLocation, double> d = service.CalculateDistanceFromEstimate;
            // A point 10 m east of a northward line gives about 10, and a point on the line gives
            // about 0. The reversed, southward line also gives 10.
            Assert.InRange(d(At(0, 0), At(100, 0), At(200, 10)), 9.9, 10.1);
            Assert.InRange(d(At(0, 0), At(100, 0), At(200, 0)), 0, 0.1);
            Assert.InRange(d(At(100, 0), At(0, 0), At(-100, -10)), 9.9, 10.1);
            // The line runs at 45°. An eastward offset of 20√2 m is 20 m across the line, and (50,
            // 60) is 10/√2 ≈ 7.07 m from it.
            Assert.InRange(d(At(0, 0), At(100, 100), At(200, 200 + 20 * Math.Sqrt(2))), 19.8, 20.2);
            Assert.InRange(d(At(0, 0), At(100, 100), At(50, 60)), 6.9, 7.2);
        }
    }
}
