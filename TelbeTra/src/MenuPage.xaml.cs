/*
 * Runs a side menu of seven framed labels. Tapping an entry sends a message naming the view to
 * show, then restyles the frames so only the chosen one looks selected. Most entries first read
 * the single row of the System table and do nothing unless an activation key is stored; three of
 * them pass that key, escaped, in a portal URL for a browser view. Selection can also change from
 * elsewhere through "MenuChange" messages, which get the same restyling. Every restyle first
 * resets all seven frames, so InitializeComponent must bind each one before any handler runs.
 */
using System;
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;

namespace TelbeTra
{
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
      // Other views report the current menu through this message, so the highlight follows
      // navigation that did not start from this page.
      MessagingCenter.Subscribe<MenuChangeMessage>(this, "MenuChange", HandleMenuChange);

      // Reset all menu selection
      ResetAllMenu();
    }

    /// <summary>
    /// Unlike the other entries, this one has no activation check and sends "PopRoot" rather than a
    /// "ChangeView" message.
    /// </summary>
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
      // A missing row or an empty key leaves both the shown view and the highlight unchanged.
      if (sys == null || String.IsNullOrEmpty(sys.ActivationKey)) return;

      // Uri.EscapeDataString keeps characters such as '+' or '/' in the key from breaking the blws
      // query value.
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

    /// <summary>
    /// Same gate and message as Logbook, differing only in name, menu type and URL path.
    /// </summary>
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

      // Gated on activation like the browser entries, but it opens its own view and sends no URL.
      MessagingCenter.Send(new ChangeViewMessage { View = NameView.Emergency }, "ChangeView");

      // Deselect all menu and select Emergency menu
      ResetAllMenu();
      SelectMenu(EmergencyMenu);
    }

    public void OnSettingsClicked(object sender, EventArgs args)
    {
      var db = DbUtil.GetDb();
      var sys = db.Table<Model.SystemModel>().FirstOrDefault();
      // Settings only needs the System row to exist, so it still opens while the activation key is
      // empty.
      if (sys == null) return;

      MessagingCenter.Send(new ChangeViewMessage { View = NameView.Settings }, "ChangeView");

      // Deselect all menu and select Settings menu
      ResetAllMenu();
      SelectMenu(SettingsMenu);
    }

    public void OnLogoutClicked(object sender, EventArgs args)
    {
      var alert = DisplayAlert("Confirm Logout", "All pending uploaded positions and events will be removed. Are you sure you want to continue?", "Yes", "No");

      // The continuation runs on the captured UI synchronization context because ResetAllMenu
      // changes frame properties; a "No" answer does nothing.
      alert.ContinueWith((r) =>
      {
        if (r.Result)
        {
          var db = DbUtil.GetDb();
          var sys = db.Table<Model.SystemModel>().FirstOrDefault();
          // Even after "Yes", nothing is sent without a stored activation key.
          if (sys == null || String.IsNullOrEmpty(sys.ActivationKey)) return;

          // After the "Logout" message every frame is reset and none is selected.
          MessagingCenter.Send(new LogoutMessage(), "Logout");

          // Deselect all menu
          ResetAllMenu();
        }
      }, TaskScheduler.FromCurrentSynchronizationContext());
    }
    
    public void HandleMenuChange(MenuChangeMessage message)
    {
      ResetAllMenu();

      // A menu type with no case here leaves all frames in their reset state.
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
    /// The selected style is font size 22 instead of 16 and left padding 12 instead of 20, with the
    /// other three sides kept; for example, padding (20,10,10,10) becomes (12,10,10,10). The
    /// frame's Content must be a Label, or the cast yields null and setting FontSize throws.
    /// </summary>
    public void SelectMenu(Frame menu)
    {
      var menuText = (menu.Content as Label);
      menuText.FontSize = 22;
      menu.Padding = new Thickness(12, menu.Padding.Top, menu.Padding.Right, menu.Padding.Bottom);
    }

    /// <summary>
    /// Logout is included here, but SelectMenu is never called with LogoutMenu, so that frame only
    /// ever has the unselected style.
    /// </summary>
    public void ResetAllMenu()
    {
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
        menuText.FontSize = 16;
        menu.Padding = new Thickness(20, menu.Padding.Top, menu.Padding.Right, menu.Padding.Bottom);

        // Clear highlight on iOS
        if(Device.OS == TargetPlatform.iOS)
          menu.BackgroundColor = Color.Transparent;
      }
    }

    /// <summary>
    /// Binds each frame by its x:Name after loading the XAML; a name missing from the XAML leaves
    /// its field null, and ResetAllMenu would then throw on the constructor's first call.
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
}
