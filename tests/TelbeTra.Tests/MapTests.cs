/*
 * Checks the separate map page opened from the toolbar, using the LoggingTests helpers to log a
 * track first. OpenMap checks that the toolbar then offers only List and returns the map view.
 * GoogleMapOf is waited on before its polylines are read.
 */
using System.Linq;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static TelbeTra.Tests.LoggingTests;

namespace TelbeTra.Tests
{
    public class MapTests
    {
        static string[] Toolbar() => Phone.Get(() => Touchscreen.ToolbarItems.Select(t => t.Text).ToArray());

        static MapExtend OpenMap()
        {
            Phone.Tap("Map");
            Phone.WaitForPage("Map");
            Assert.Equal(new[] { "List" }, Toolbar());
            return Phone.Get(() => Touchscreen.Find<MapExtend>("MapExtend"));
        }

        [Fact]
        public void TheMapPageDrawsTheTrackAndJoinsEachNewFix()
        {
            if (!Phone.Start())
                return;
            StartLogging();
            Track();
            var map = OpenMap();
            Phone.WaitFor(() => MapRenderer.GoogleMapOf(map)?.Polylines.Count == 1, "the track");
            // The stored fixes plus D: the map's track includes D although no position row holds
            // it.
            var track = new[] { At(150, 0), At(200, 20), At(350, 40), At(400, 80) };
            Assert.Equal(track.Select(l => (l.Latitude, l.Longitude)),
                MapRenderer.GoogleMapOf(map).Polylines[0].Points.Select(p => (p.Latitude, p.Longitude)));
            Assert.Equal((track[3].Latitude, track[3].Longitude), (map.VisibleRegion.Center.Latitude, map.VisibleRegion.Center.Longitude));

            // A new fix adds a second two-point polyline from the previous end to the new fix,
            // leaving the first line as it was.
            Fix(450, 80, 70);
            Assert.Equal(2, MapRenderer.GoogleMapOf(map).Polylines.Count);
            Assert.Equal(new[] { track[3].Latitude, At(450, 80).Latitude }, MapRenderer.GoogleMapOf(map).Polylines[1].Points.Select(p => p.Latitude));

            // List returns to the main page, whose toolbar offers Map again.
            Phone.Tap("List");
            Phone.WaitForPage("DalleNo");
            Phone.WaitFor(() => Toolbar().SequenceEqual(new[] { "Map" }), "the Map button");
        }

        [Fact]
        public void WithoutATrackTheMapCentresOnTheLastFix()
        {
            if (!Phone.Start())
                return;
            StartLogging();
            Fix(150, 0, 30);
            var map = OpenMap();
            Phone.WaitFor(() => MapRenderer.GoogleMapOf(map) != null, "the map");
            // With one stored fix there is nothing to draw, yet the map still centres on that fix.
            Assert.Empty(MapRenderer.GoogleMapOf(map).Polylines);
            Assert.Equal(At(150, 0).Latitude, map.VisibleRegion.Center.Latitude);
        }
    }
}
