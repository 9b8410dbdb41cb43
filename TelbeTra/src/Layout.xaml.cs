/*
 * Acts as the app's root page: a popover menu beside a detail NavigationPage whose content is
 * driven by MessagingCenter messages. At start-up the first SystemModel row decides between the
 * login page and the main page. Login stores the activation key, fetches yacht properties in the
 * background and shows the main page; logout clears the key and local data and returns to login.
 * ChangeView messages build pages and push them or replace the stack.
 */
using System;
using System.Linq;
using TelbeTra.Model;
using Xamarin.Forms;


namespace TelbeTra
{
	using SQLite = global::SQLite.SQLiteConnection;
	public class Layout : MasterDetailPage
    {

        protected ToolbarItem MapSwitchButton { get; set; }

        public Layout()
        {
			InitLayout();
            InitMessageSubscribe();
        }

        public void InitLayout() {
			Master = new MenuPage();
			if (Device.OS == TargetPlatform.iOS) {
				Master.Title = "Menu";
			}
			MasterBehavior = MasterBehavior.Popover;

			SQLite db = DbUtil.GetDb();
			Model.SystemModel system = db.Table<Model.SystemModel>().FirstOrDefault();

			// Both a key and the activated flag are needed for the main page; the map button is
			// only added on that path, so MapSwitchButton stays null until activation or login.
			if (string.IsNullOrEmpty(system.ActivationKey) || !system.IsActivated)
			{
                Detail = CreateNavPage(new LoginPage());
			}
			else {
                Detail = CreateNavPage(new MainPage());

                ToolbarItems.Add(CreateMapSwitchButton());
            }
        }

		public ToolbarItem CreateMapSwitchButton() {

            // The button's Text is its state: while it reads "Map" a tap switches it to "List" and
            // asks for the map view, otherwise it reverts and pops the stack to its root. Icons
            // are given in iOS, Android, Windows Phone order.
            MapSwitchButton = new ToolbarItem("Map", Device.OnPlatform<string>("map1.png", "map.png", ""), () =>
            {

                if (MapSwitchButton.Text == "Map")
                {

                    MapSwitchButton.Icon = Device.OnPlatform<string>("data1.png", "data.png", "");   
                    MapSwitchButton.Text = "List";
				    MessagingCenter.Send<ChangeViewMessage>(new ChangeViewMessage() { View = NameView.Map }, "ChangeView");
				}
                else {
                    MapSwitchButton.Icon = Device.OnPlatform<string>("map1.png", "map.png", "");
                    MapSwitchButton.Text = "Map";
                    MessagingCenter.Send<Message>(new Message(), "PopRoot");
                }
            });

			return MapSwitchButton;
		}

        private Page CreateNavPage(Page page) {
            return new NavigationPage(page)
			{
				BarBackgroundColor = Color.FromRgb(84, 136, 227),
				BarTextColor = Color.White
			};
        }

        /// <summary>
        /// With clearStack the detail becomes a fresh NavigationPage holding only this page;
        /// otherwise the page is pushed on the current stack without awaiting, so the call returns
        /// before the push finishes.
        /// </summary>
        public Page SetPage(Page page, bool clearStack=false) {
            
            if (clearStack)
            {
                Detail = CreateNavPage(page);
            }
            else {

                var navPage = Detail as NavigationPage;
                navPage.PushAsync(page);
            }
            page.Icon = Device.OnPlatform<string>("appicon.png", "appicon.png", "");
            return page;

        }

        public void InitMessageSubscribe() {
			MessagingCenter.Subscribe<ChangeViewMessage>(this, "ChangeView", OnChangeViewHandler);
            MessagingCenter.Subscribe<Message>(this, "ChangeMapMenu", OnChangeMapMenuHandler);
			MessagingCenter.Subscribe<Message>(this, "ChangeListMenu", OnChangeListMenuHandler);         
            MessagingCenter.Subscribe<Message>(this, "PopView", OnPopViewHandler);
            MessagingCenter.Subscribe<Message>(this, "PopRoot", OnPopRootHandler);
            MessagingCenter.Subscribe<LoginMessage>(this, "Login", OnLoginHandler);
			MessagingCenter.Subscribe<LogoutMessage>(this, "Logout", OnLogoutHandler);

        }

        /// <summary>
        /// These two only change the button's look to match a view already shown and send no
        /// message, unlike a tap; they rely on MapSwitchButton already existing.
        /// </summary>
        public void OnChangeMapMenuHandler(Message message) {
            MapSwitchButton.Text = "Map";
            MapSwitchButton.Icon = Device.OnPlatform<string>("map1.png", "map.png", "");
        }

        public void OnChangeListMenuHandler(Message message)
        {
            MapSwitchButton.Text = "List";
            MapSwitchButton.Icon = Device.OnPlatform<string>("data1.png", "data.png", "");
        }

        public void OnChangeViewHandler(ChangeViewMessage message) {
			try {

				// Closing the menu sits in a try whose catch swallows any error, so page switching
				// goes on regardless.
				IsPresented = false;
			}
			catch {
				
			}

            Page page = null;
			switch (message.View) {
                case NameView.Main:
                    page = new MainPage();
                    SetPage(page, message.ClearStack);
                    break;
				case NameView.Register:
                    page = new RegisterPage();
                    SetPage(page, message.ClearStack);
					break;
                case NameView.CreateEvent:
                    page = new NewEventPage();
                    SetPage(page, message.ClearStack);
					break;
                case NameView.EditEvent:
                    page = new NewEventPage();
                    SetPage(page, message.ClearStack);
                    break;
                case NameView.Map:
                    page = new MapPage();
                    SetPage(page, message.ClearStack);
                    break;
                case NameView.Weather:
                    page = new WeatherPage();
                    SetPage(page, message.ClearStack);
                    break;
                case NameView.Browser:
                    page = new BrowserPage();
                    SetPage(page, message.ClearStack);
                    break;
                case NameView.Emergency:
                    page = new EmergencyPage();
                    SetPage(page, message.ClearStack);
                    break;
                case NameView.Settings:
                    page = new SettingsPage();
                    SetPage(page, message.ClearStack);
                    break;
			}

            // Data is handed over after the page is pushed or set, and only to pages implementing
            // IViewData; a view not in the switch leaves page null, so nothing is shown or passed.
            if (message.ViewData != null && page is IViewData)
            {
                (page as IViewData).SetData(message.ViewData);
            }
        }

        /// <summary>
        /// Both pop handlers act on the current detail stack and do not await the pop.
        /// </summary>
        public void OnPopViewHandler(Message message) {
            var navPage = Detail as NavigationPage;
            navPage.PopAsync();
        }

        public void OnPopRootHandler(Message message)
        {
            var navPage = Detail as NavigationPage;
            navPage.PopToRootAsync();
        }

        public void OnLoginHandler(LoginMessage message) {
			

			// An empty key ends here with nothing changed.
			if (string.IsNullOrEmpty(message.ActivationKey))
			{
				return;
			}

			 

			// Save data login
			SQLite db = DbUtil.GetDb();
			Model.SystemModel system = db.Table<SystemModel>().FirstOrDefault();
			
            // The key is saved and committed before the yacht lookup, so the account stays
            // activated whatever that call returns.
            system.IsActivated = true;
			system.ActivationKey = message.ActivationKey;

			
			db.Update(system);
			db.SaveTransactionPoint();
			db.Commit();

                // Call API for get yacht properties
                WebService.Api.SetActivationKey(message.ActivationKey);
                // The success callback runs later, re-reads the row and stores name, call sign and
                // MMSI, the values EmergencyPage puts into its distress texts; the handler
                // meanwhile goes on without waiting.
                WebService.Api.Call<WebService.YachtProperties>()
				.Get()
				.Success((data) => {
					
					db = DbUtil.GetDb();
					system = db.Table<Model.SystemModel>().FirstOrDefault();

					system.YachtName = data.YachtName;
					system.CallSign = data.CallSign;
					system.Mmsi = data.Mmsi;

					db.Update(system);
					db.SaveTransactionPoint();
					db.Commit();
				});

            // Show map change menu
            Device.BeginInvokeOnMainThread(() =>
            {
                ToolbarItems.Add(CreateMapSwitchButton());
            });


            // Change page
            Detail = CreateNavPage(new MainPage());
           
        }

		/// <summary>
		/// Logout drops the key, stops logging (which stores a held-back fix) and then wipes logged
		/// positions, events, event types and weather, so nothing carries over to the next account.
		/// </summary>
		public void OnLogoutHandler(LogoutMessage message)
		{
            // Only the key and the flag are cleared; yacht name, call sign and MMSI stay in the
            // row for a later login.
            SQLite db = DbUtil.GetDb();
            Model.SystemModel system = db.Table<Model.SystemModel>().FirstOrDefault();

			system.ActivationKey = null;
			system.IsActivated = false;

            db.Update(system);
            db.SaveTransactionPoint();
            db.Commit();

            LoggerState.IsLoggerOn = false;
            EngineState.IsEngineOn = false;
            DependencyService.Get<IGeoLocator>().StopLogger();

            db.DeleteAll<Model.PositionModel>();
            db.DeleteAll<Model.EventModel>();
            db.DeleteAll<Model.EventTypeModel>();
            db.DeleteAll<Model.WeatherModel>();

            // The in-memory position cache is cleared too, so it matches the emptied tables.
            PositionCache.Clear();

            Device.BeginInvokeOnMainThread(() =>
            {


                // On the main thread the stack is replaced by LoginPage alone, the menu is closed
                // and the map button is removed if one was ever created.
                SetPage(new LoginPage(), true);

                try
                {
                    IsPresented = false;

                }
                catch
                {

                }

                if (MapSwitchButton != null)
                {
                    ToolbarItems.Remove(MapSwitchButton);
                }
            });
           
		}
    }
}
