using System;
using Xamarin.Forms;
using System.Linq;
using Xamarin.Forms.Maps;
using SQLite;
using System.Threading.Tasks;

namespace TelbeTra
{
  /// <summary>
  /// Shows the logged track and follows new fixes while the page is visible.
  /// </summary>
  public class MapPage : ContentPage
  {
    protected MapExtend Map { get; set; }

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
      // Paired with the removal in OnDisappearing, so the map gets positions only while the page
      // is on screen.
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
      // Cached points of the current track group, oldest first.
      var locations = PositionCache.GetGroupLocation();

      // A polyline needs at least two points. With zero or one cached point the map centres on the
      // device's last fix instead.
      if (locations.Length > 1)
      {
        Map.AddPolylines(locations.Select(x => x).ToArray());
        // Centres on the newest cached point with a 0.5 km radius.
        var lat = locations.Select(x => x.Latitude).Last();
        var lon = locations.Select(x => x.Longitude).Last();

        Map.MoveToRegion(MapSpan.FromCenterAndRadius(
          new Position(lat, lon),
          Distance.FromKilometers(0.5)));

        // Seeds PreviousLocation so the first live fix joins onto the end of the cached track.
        PreviousLocation = locations.Last();
      }
      else
      {
        GeoLocation location = DependencyService.Get<IGeoLocator>().GetLastLocation();
        // GetLastLocation may have no fix yet, in which case the map keeps its default region.
        if (location != null)
        {
          Map.MoveToRegion(MapSpan.FromCenterAndRadius(
            new Position(location.Latitude, location.Longitude),
            Distance.FromKilometers(1)));
        }
      }
    }

    /// <summary>
    /// Called by the locator for each new fix. It draws only the segment from the previous fix, not
    /// the whole track again.
    /// </summary>
    public void PositionUpdated(GeoLocation location)
    {
      // The first fix with no track yet has nothing to join to, so it is only stored.
      if (PreviousLocation == null)
      {
        PreviousLocation = location;
        return;
      }

      Map.AddPolylines(new GeoLocation[] { PreviousLocation, location });
      PreviousLocation = location;
    }
  }

  public class MenuPage : ContentPage
  {
    private Frame LoggerMenu;
    private Frame LogbookMenu;
    private Frame ManualMenu;
    private Frame YachtSpecsMenu;
    private Frame EmergencyMenu;
    private Frame SettingsMenu;
    private Frame LogoutMenu;

    public MenuPage()
    {
      InitializeComponent();
      // Lets other pages move the highlight, for example when they navigate back to a menu target.
      MessagingCenter.Subscribe<MenuChangeMessage>(this, "MenuChange", HandleMenuChange);

      // Reset all menu selection
      ResetAllMenu();
    }

    public void OnLoggerClicked(object sender, EventArgs args)
    {
      // Pop to root view
      MessagingCenter.Send(new Message(), "PopRoot");

      // Deselect all menu and select Logger menu
      ResetAllMenu();
      SelectMenu(LoggerMenu);
    }

    public void OnLogbookClicked(object sender, EventArgs args)
    {
      // Don't allow Logbook to be clicked if it's not yet activated
      var db = DbUtil.GetDb();
      var sys = db.Table<Model.SystemModel>().FirstOrDefault();
      if (sys == null || String.IsNullOrEmpty(sys.ActivationKey)) return;

      MessagingCenter.Send(
        new ChangeViewMessage
        {
          View = NameView.Browser,
          ViewData = new BrowserData()
          {
            Name = "Logbook",
            MenuType = MenuType.Logbook,
            Url = "https://yachtportal.example/Mobile/Logbook?blws=" + Uri.EscapeDataString(sys.ActivationKey)
          }
        }, "ChangeView");

      // Deselect all menu and select Logbook menu
      ResetAllMenu();
      SelectMenu(LogbookMenu);
    }

    public void OnManualClicked(object sender, EventArgs args)
    {
      // Don't allow Manual Library to be clicked if it's not yet activated
      var db = DbUtil.GetDb();
      var sys = db.Table<Model.SystemModel>().FirstOrDefault();
      if (sys == null || String.IsNullOrEmpty(sys.ActivationKey)) return;

      MessagingCenter.Send(
        new ChangeViewMessage
        {
          View = NameView.Browser,
          ViewData = new BrowserData()
          {
            Name = "Manual Library",
            MenuType = MenuType.Manual,
            Url = "https://yachtportal.example/Mobile/Manual?blws=" + Uri.EscapeDataString(sys.ActivationKey)
          }
        }, "ChangeView");

      // Deselect all menu and select Manual Library menu
      ResetAllMenu();
      SelectMenu(ManualMenu);
    }

    public void OnYachtSpecsClicked(object sender, EventArgs args)
    {
      // Don't allow Yacht Specification to be clicked if it's not yet activated
      var db = DbUtil.GetDb();
      var sys = db.Table<Model.SystemModel>().FirstOrDefault();
      if (sys == null || String.IsNullOrEmpty(sys.ActivationKey)) return;

      MessagingCenter.Send(
        new ChangeViewMessage
        {
          View = NameView.Browser,
          ViewData = new BrowserData()
          {
            Name = "Yacht Specification",
            MenuType = MenuType.YachSpecs,
            Url = "https://yachtportal.example/Mobile/YachtSpecs?blws=" + Uri.EscapeDataString(sys.ActivationKey)
          }
        }, "ChangeView");

      // Deselect all menu and select Yacht Specs menu
      ResetAllMenu();
      SelectMenu(YachtSpecsMenu);
    }

    public void OnEmergencyClicked(object sender, EventArgs args)
    {
      // Don't allow Emergency to be clicked if it's not yet activated
      var db = DbUtil.GetDb();
      var sys = db.Table<Model.SystemModel>().FirstOrDefault();
      if (sys == null || String.IsNullOrEmpty(sys.ActivationKey)) return;

      MessagingCenter.Send(new ChangeViewMessage { View = NameView.Emergency }, "ChangeView");

      // Deselect all menu and select Emergency menu
      ResetAllMenu();
      SelectMenu(EmergencyMenu);
    }

    public void OnSettingsClicked(object sender, EventArgs args)
    {
      var db = DbUtil.GetDb();
      var sys = db.Table<Model.SystemModel>().FirstOrDefault();
      // Settings needs only the System row to exist, not an activation key.
      if (sys == null) return;

      MessagingCenter.Send(new ChangeViewMessage { View = NameView.Settings }, "ChangeView");

      // Deselect all menu and select Settings menu
      ResetAllMenu();
      SelectMenu(SettingsMenu);
    }

    public void OnLogoutClicked(object sender, EventArgs args)
    {
      // DisplayAlert returns a task whose result is true when "Yes" is chosen.
      var alert = DisplayAlert("Confirm Logout", "All pending uploaded positions and events will be removed. Are you sure you want to continue?", "Yes", "No");

      // Runs after the alert closes. Nothing happens on "No" or when the device is not activated.
      alert.ContinueWith((r) =>
      {
        if (r.Result)
        {
          var db = DbUtil.GetDb();
          var sys = db.Table<Model.SystemModel>().FirstOrDefault();
          if (sys == null || String.IsNullOrEmpty(sys.ActivationKey)) return;

          MessagingCenter.Send(new LogoutMessage(), "Logout");

          // Deselect all menu
          ResetAllMenu();
        }
      }, TaskScheduler.FromCurrentSynchronizationContext());
    }
    
    public void HandleMenuChange(MenuChangeMessage message)
    {
      // Resetting first keeps at most one item highlighted. A menu type with no case here leaves
      // every item deselected.
      ResetAllMenu();

      switch(message.Menu)
      {
        case MenuType.Logger:
          SelectMenu(LoggerMenu);
          break;
        case MenuType.Logbook:
          SelectMenu(LogbookMenu);
          break;
        case MenuType.Manual:
          SelectMenu(ManualMenu);
          break;
        case MenuType.YachSpecs:
          SelectMenu(YachtSpecsMenu);
          break;
        case MenuType.Emergency:
          SelectMenu(EmergencyMenu);
          break;
        case MenuType.Settings:
          SelectMenu(SettingsMenu);
          break;
      }

    }

    /// <summary>
    /// Selected style is 22 pt text and a 12 left padding. Only the left padding changes. Requires
    /// the frame's content to be a Label.
    /// </summary>
    public void SelectMenu(Frame menu)
    {
      var menuText = (menu.Content as Label);
      menuText.FontSize = 22;
      menu.Padding = new Thickness(12, menu.Padding.Top, menu.Padding.Right, menu.Padding.Bottom);
    }

    public void ResetAllMenu()
    {
      // LogoutMenu is reset along with the rest but is never selected.
      var allMenu = new Frame[]
      {
        LoggerMenu, 
        LogbookMenu, 
        ManualMenu, 
        YachtSpecsMenu, 
        EmergencyMenu, 
        SettingsMenu, 
        LogoutMenu
      };

      foreach(var menu in allMenu)
      {
        var menuText = (menu.Content as Label);
        // Unselected style is 16 pt text and a 20 left padding, the counterpart of SelectMenu.
        menuText.FontSize = 16;
        menu.Padding = new Thickness(20, menu.Padding.Top, menu.Padding.Right, menu.Padding.Bottom);

        // Clear highlight on iOS
        if(Device.OS == TargetPlatform.iOS)
          menu.BackgroundColor = Color.Transparent;
      }
    }

    /// <summary>
    /// Each name must match an x:Name in the XAML. Otherwise the field stays null and ResetAllMenu
    /// fails on it.
    /// </summary>
    private void InitializeComponent()
    {
      global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MenuPage));
      
      LoggerMenu = this.FindByName<Frame>("LoggerMenu");
      LogbookMenu = this.FindByName<Frame>("LogbookMenu");
      ManualMenu = this.FindByName<Frame>("ManualMenu");
      YachtSpecsMenu = this.FindByName<Frame>("YachtSpecsMenu");
      EmergencyMenu = this.FindByName<Frame>("EmergencyMenu");
      SettingsMenu = this.FindByName<Frame>("SettingsMenu");
      LogoutMenu = this.FindByName<Frame>("LogoutMenu");
    }
  }   
  
  /* Local message */
  public class EventChangedMessage
  {
    /// <summary>
    /// Only one of these three is expected to be set per message.
    /// </summary>
    public Model.EventModel CreatedEvent { get; set; }

    public Model.EventModel UpdatedEvent { get; set; }

    public Model.EventModel DeletedEvent { get; set; }
  }

  /* Local message */
  public class MenuChangeMessage
  {
    public MenuType Menu { get; set; }
  }

  // Use this for simple message
  public class Message
  {
  }

  // Use this to message login information
  public class LoginMessage
  {
    public string ActivationKey { get; set; }
  }

  public class LogoutMessage
  {

  }

  // Use this to message for Change View request
  public class ChangeViewMessage
  {
    public NameView View { get; set; }

    public object ViewData { get; set; }

    /// <summary>
    /// Set by the sender of a view change.
    /// </summary>
    public bool ClearStack { get; set; }

    public bool SingleInstance { get; set; }
  }
}
