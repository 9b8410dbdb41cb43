/*
 * Shows the live track on a map. On appearing, it draws the current group's cached positions and
 * centres on the newest one. It then listens for fixes and extends the line one segment at a time,
 * and it stops listening on disappearing. PreviousLocation joins the cached track to the live one.
 */
using Xamarin.Forms;
using System.Linq;
using Xamarin.Forms.Maps;

namespace TelbeTra
{
  public class MapPage : ContentPage
  {
    protected MapExtend Map { get; set; }

    /// <summary>
    /// The last point drawn. Each new fix is joined to it, and while it is null the next fix only
    /// becomes the starting point.
    /// </summary>
    protected GeoLocation PreviousLocation { get; set; }

    protected bool IsLoggerOn { get; set; }

    public MapPage()
    {
      Title = "Map";
      InitMap();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      // Clear all menu selection
      MessagingCenter.Send(new Message(), "ChangeListMenu");      

      InitData();
      // Registering after InitData means live fixes are joined only once PreviousLocation has been
      // taken from the cache.
      DependencyService.Get<IGeoLocator>().AddPositionListener(PositionUpdated);
    }

    protected override void OnDisappearing()
    {
      DependencyService.Get<IGeoLocator>().RemovePositionListener(PositionUpdated);

      base.OnDisappearing();
    }

    public void InitMap()
    {
      Map = new MapExtend {
        IsShowingUser = true,
        IsLoggerOn = LoggerState.IsLoggerOn,
        VerticalOptions = LayoutOptions.FillAndExpand
      };

      var stack = new StackLayout { 
        Spacing = 0
      };
      stack.Children.Add(Map);

      Content = stack;
    }

    public void InitData()
    {
      var locations = PositionCache.GetGroupLocation();

      // A single position cannot form a line, so with fewer than two cached positions the map
      // centres on the locator's last known fix instead, or stays where it is if there is none.
      if (locations.Length > 1)
      {
        Map.AddPolylines(locations);
        var lat = locations.Select(x => x.Latitude).Last();
        var lon = locations.Select(x => x.Longitude).Last();

        Map.MoveToRegion(MapSpan.FromCenterAndRadius(
          new Position(lat, lon),
          Distance.FromKilometers(0.5)));

        // Remembering the end of the cached track lets the next live fix continue it without a
        // gap.
        PreviousLocation = locations.Last();
      }
      else
      {
        GeoLocation location = DependencyService.Get<IGeoLocator>().GetLastLocation();
        if (location != null)
        {
          Map.MoveToRegion(MapSpan.FromCenterAndRadius(
            new Position(location.Latitude, location.Longitude),
            Distance.FromKilometers(1)));
        }
      }
    }

    public void PositionUpdated(GeoLocation location)
    {
      if (PreviousLocation == null)
      {
        PreviousLocation = location;
        return;
      }

      Map.AddPolylines(new GeoLocation[] { PreviousLocation, location });
      PreviousLocation = location;
    }
  }
}
