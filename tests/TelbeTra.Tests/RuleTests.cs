/*
 * Unit tests of the rules the jobs use: GeoLocation's distance, speed and bearing, how positions
 * are formatted under a culture with a decimal comma, and how PositionCache groups fixes and
 * computes stats. They run directly in the test runner. The Settings test is different: it calls
 * Phone.Start, so in the runner it only launches the phone's process and returns, and its body
 * runs against the app's database inside that process. PositionCache is used through static calls,
 * so InitCache sets up the state that the later asserts read, and Clear empties it at the end.
 */
using System;
using System.Globalization;
using System.Linq;
using TelbeTra.Model;
using Xunit;

namespace TelbeTra.Tests
{
    /// <summary>
    /// The rules the jobs rest on: GeoLocation's measures, PositionCache's groups and stats, Settings.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// A fixed time keeps every Time value the same from run to run; Rotterdam's fix is three
        /// hours after Amsterdam's, so speeds below are the distance divided by 3 h.
        /// </summary>
        static readonly DateTime Noon = new DateTime(2026, 6, 1, 12, 0, 0);
        static readonly GeoLocation Amsterdam = new GeoLocation { Latitude = 52.3676, Longitude = 4.9041, Time = Noon };
        static readonly GeoLocation Rotterdam = new GeoLocation { Latitude = 51.9244, Longitude = 4.4777, Time = Noon.AddHours(3) };

        static GeoLocation At(double latitude, double longitude, int minutes = 0, bool isRecord = true) =>
            new GeoLocation { Latitude = latitude, Longitude = longitude, Time = Noon.AddMinutes(minutes), IsRecord = isRecord };

        [Fact]
        public void GeoLocationMeasuresDistanceSpeedAndBearing()
        {
            // One distance in four units: 57.23 km is 57229 m, 35.56 statute miles and 30.90 nm
            // (57.23 / 1.852).
            Assert.Equal(57.23, Amsterdam.Distance(Rotterdam, GeoDistanceUnit.Kilometers), 2);
            Assert.Equal(57229, Amsterdam.Distance(Rotterdam, GeoDistanceUnit.Meters), 0);
            Assert.Equal(35.56, Amsterdam.Distance(Rotterdam, GeoDistanceUnit.Miles), 2);
            Assert.Equal(30.90, Amsterdam.Distance(Rotterdam, GeoDistanceUnit.NauticalMiles), 2);

            // 30.9 nm in three hours, whichever fix comes first.
            Assert.Equal(10.30, Rotterdam.Speed(Amsterdam, GeoSpeedUnit.Knot), 2);
            // 57.23 km / 3 h = 19.08 km/h, and 19.08 / 3.6 = 5.30 m/s.
            Assert.Equal(19.08, Amsterdam.Speed(Rotterdam, GeoSpeedUnit.KiloMeterHour), 2);
            Assert.Equal(5.30, Amsterdam.Speed(Rotterdam, GeoSpeedUnit.MeterSecond), 2);
            // At(53, 5) has the same Time as Amsterdam, and the expected speed for zero elapsed
            // time is 0.
            Assert.Equal(0, Amsterdam.Speed(At(53, 5), GeoSpeedUnit.Knot));

            // To.Bearing(From) is the course from From to To.
            Assert.Equal(210.73, Rotterdam.Bearing(Amsterdam), 2);
            // Cardinal checks to six digits: moving north from the origin gives 0, east gives 90,
            // and west gives 270.
            Assert.Equal(0, At(1, 0).Bearing(At(0, 0)), 6);
            Assert.Equal(90, At(0, 1).Bearing(At(0, 0)), 6);
            Assert.Equal(270, At(0, 0).Bearing(At(0, 1)), 6);
        }

        [Fact]
        public void PositionsAreWrittenWithADecimalPointInACultureWithADecimalComma()
        {
            // The current culture is saved and restored in finally, so a failing assert cannot
            // leave the comma culture on this thread for later tests.
            var culture = CultureInfo.CurrentCulture;
            // InvariantCulture is read-only, so it is cloned first; only the decimal separator
            // changes.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            try
            {
                // Both formatters must ignore the current culture. With a decimal comma the output
                // would be "52,5,-4,25", where the comma between latitude and longitude could no
                // longer be told apart.
                Assert.Equal("52.5,-4.25", new PositionModel { Latitude = 52.5, Longitude = -4.25 }.GetLatLng());
                Assert.Equal("52.5,-4.25", At(52.5, -4.25).ToString());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PositionCacheKeepsGroupsStatsAndRecords()
        {
            var oldGroup = Guid.NewGuid();
            var group = Guid.NewGuid();
            // Four stored fixes ten minutes apart, two in each group; the later group holds
            // minutes 20 and 30.
            var stored = new[] { At(50, 4, 0), At(50.1, 4, 10), At(51, 4, 20), At(51.1, 4, 30) };
            stored[0].GroupId = stored[1].GroupId = oldGroup;
            stored[2].GroupId = stored[3].GroupId = group;

            // After InitCache the current group is the one holding the last stored fixes, which
            // the next line checks.
            PositionCache.InitCache(stored, true);
            Assert.Equal(group, PositionCache.CurrentGroupId);
            // A fix with isRecord false is counted in Positions (5) but not in GetRecordCount (4).
            PositionCache.Add(At(51.2, 4, 40, isRecord: false));

            Assert.Equal(5, PositionCache.Positions.Length);
            Assert.Equal(4, PositionCache.GetRecordCount());
            // Only the current group's fixes are returned: 51, 51.1 and the added 51.2. With a
            // time of minute 30, the fixes from that time on (minutes 30 and 40) remain, so the
            // bound is inclusive.
            Assert.Equal(new[] { 51, 51.1, 51.2 }, PositionCache.GetGroupLocation().Select(x => x.Latitude));
            Assert.Equal(new[] { 51.1, 51.2 }, PositionCache.GetGroupLocation(Noon.AddMinutes(30)).Select(x => x.Latitude));
            Assert.Equal(51.2, PositionCache.GetGroupLatestLocation().Latitude);

            // 0.1 degree of latitude is 6 nm: 36 knots over ten minutes.
            var stats = PositionCache.GetCurrentGroupStats();
            // There is one stat for each consecutive pair in the group, so three fixes give 2
            // stats; the first ends at stored[3] and the second ends at minute 40.
            Assert.Equal(2, stats.Length);
            Assert.Same(stored[3], stats[0].To);
            Assert.Equal(Noon.AddMinutes(40), stats[1].Time);
            // 0.1 degree of latitude is about 11.12 km, and 6.91 is that distance in statute
            // miles; the speed, 36.02, is in knots.
            Assert.Equal(6.91, stats[1].Distance, 2);
            Assert.Equal(36.02, stats[1].Speed, 2);
            // With a time of minute 30, only the pair from minute 30 to minute 40 is left.
            Assert.Single(PositionCache.GetCurrentGroupStats(Noon.AddMinutes(30)));
            Assert.Equal(stats[1].Speed, PositionCache.GetLatestStats().Speed);

            // A new group id starts an empty current group, so the group queries return empty or
            // null.
            PositionCache.NewGroupId();
            Assert.Empty(PositionCache.GetGroupLocation());
            Assert.Null(PositionCache.GetGroupLatestLocation());
            Assert.Null(PositionCache.GetLatestStats());

            // Clear empties the static cache, so other tests that use PositionCache do not see
            // these fixes.
            PositionCache.Clear();
            Assert.Empty(PositionCache.Positions);
        }

        [Fact]
        public void SettingsReadTheSystemRowAgainOnReload()
        {
            // In the runner, Start returns false once the phone's process has passed this test;
            // the body below runs only in that process.
            if (!Phone.Start())
                return;
            Phone.WaitForPage("Login");
            var changes = 0;
            // The handler is attached before any change. The assert at the end expects exactly one
            // event, raised by Reload.
            Settings.OnSettingsChanged += (s, e) => changes++;
            Phone.Do(() =>
            {
                Assert.Null(Settings.GraphYMin);
                var db = DbUtil.GetDb();
                var system = db.Table<SystemModel>().First();
                // An empty MinYAxis is expected to read back as null, and the text "12.5" as the
                // number 12.5.
                system.MinYAxis = "";
                system.MaxYAxis = "12.5";
                system.UploadFrequency = 5;
                system.CloseSegment = (int)StopSegmentAction.AlwaysClose;
                db.Update(system);
                // Writing the row does not change Settings by itself: the old values stay until
                // Reload.
                Assert.Null(Settings.GraphYMax);

                Settings.Reload();
                Assert.Null(Settings.GraphYMin);
                Assert.Equal(12.5, Settings.GraphYMax);
                Assert.Equal(5, Settings.UploaderSecond);
                Assert.Equal(StopSegmentAction.AlwaysClose, Settings.StopSegment);
                // MaxKtsSpeed was not touched here, so it keeps the value 40 that a fresh database
                // starts with.
                Assert.Equal(40, Settings.MaxKtsSpeed);
                Assert.Equal(1, changes);
            });
        }
    }
}
