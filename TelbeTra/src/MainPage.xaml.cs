/*
 * Runs the main logging screen. It loads stored positions and events from the local SQLite
 * database, builds the speed charts, the mini-map and the event list, and switches the engine and
 * logger states, recording an event each time. Fixes from the platform geo-locator enter through
 * PositionUpdated, go into PositionCache, and then update the charts, statistics, map track and
 * any events that still lack a location, all on the main thread. Three repeating ThreadScheduler
 * jobs upload events and photos, upload positions, and refresh the log-duration title. Changes to
 * the event list travel as "EventChanged" messages to OnEventChangedHandler. The constructor's
 * Init order matters: InitEvents reads EventResources and may call StartLogger, which uses Map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XLabs.Platform.Services.Media;
using SQLite;
using TelbeTra.WebService;
using TelbeTra.Model;
using System.IO;
using System.Globalization;
using System.Threading.Tasks;
using Toasts.Forms.Plugin.Abstractions;
using Acr.UserDialogs;

namespace TelbeTra
{
    /// <summary>
    /// Main Application Page
    /// </summary>
    public partial class MainPage : ContentPage
    {

        /// <summary>
        /// OverallData for graphs
        /// </summary>
        private ObservableCollection<DateTimeChartPoint> _OverallData;

        /// <summary>
        /// OverallData for graphs
        /// </summary>
        public ObservableCollection<DateTimeChartPoint> OverallData
        {
            // Holds the raw speed points. RenderPositionCache and UpdateStats derive MinData,
            // MaxData and AverageData from it. The x value of each point is its index in the
            // collection.
            get
            {
                return _OverallData;
            }
            // The setter returns early when given the same instance, so bindings are notified only
            // when a new collection is assigned. Adding to or removing from the existing
            // collection raises the collection's own events instead.
            set
            {
                // Validation
                if (_OverallData == value)
                {
                    return;
                }

                _OverallData = value;
                OnPropertyChanged(nameof(OverallData));
            }
        }        

        /// <summary>
        /// MinData for graphs.
        /// </summary>
        private ObservableCollection<DateTimeChartPoint> _MinData;

        /// <summary>
        /// MinData for graphs.
        /// </summary>
        public ObservableCollection<DateTimeChartPoint> MinData
        {
            get
            {
                return _MinData;
            }
            // Running minimum of OverallData, shown as one of the three series on OverallChart.
            // InitChart binds it by the property name "MinData", so assigning a new collection
            // here replaces the plotted series.
            set
            {
                // Validation
                if (_MinData == value)
                {
                    return;
                }

                _MinData = value;
                OnPropertyChanged(nameof(MinData));
            }
        }

        /// <summary>
        /// AverageData for graphs.
        /// </summary>
        private ObservableCollection<DateTimeChartPoint> _AverageData;

        /// <summary>
        /// AverageData for graphs.
        /// </summary>
        public ObservableCollection<DateTimeChartPoint> AverageData
        {
            get
            {
                return _AverageData;
            }
            // Running mean of OverallData, drawn on OverallChart in a different colour from the
            // min and max lines.
            set
            {
                // Validation
                if (_AverageData == value)
                {
                    return;
                }

                _AverageData = value;
                OnPropertyChanged(nameof(AverageData));
            }
        }

        /// <summary>
        /// MaxData for graphs.
        /// </summary>
        private ObservableCollection<DateTimeChartPoint> _MaxData;

        /// <summary>
        /// MaxData for graphs.
        /// </summary>
        public ObservableCollection<DateTimeChartPoint> MaxData
        {
            get
            {
                return _MaxData;
            }
            // Running maximum of OverallData, bound by name as the third series of OverallChart.
            set
            {
                // Validation
                if (_MaxData == value)
                {
                    return;
                }

                _MaxData = value;
                OnPropertyChanged(nameof(MaxData));
            }
        }

        /// <summary>
        /// RecentData for graphs
        /// </summary>
        private ObservableCollection<DateTimeChartPoint> _RecentData;

        /// <summary>
        /// RecentData for graphs
        /// </summary>
        public ObservableCollection<DateTimeChartPoint> RecentData
        {
            get
            {
                return _RecentData;
            }
            // Speed points from the last RecentMinute minutes, the only series on RecentChart.
            // UpdateStats removes points whose Time is older than that window.
            set
            {
                // Validation
                if (_RecentData == value)
                {
                    return;
                }

                _RecentData = value;
                OnPropertyChanged(nameof(RecentData));
            }
        }

        /// <summary>
        /// Private event collection reference
        /// </summary>
        private ObservableCollection<EventData> _Events;

        /// <summary>
        /// Event data collection binding
        /// </summary>
        public ObservableCollection<EventData> Events
        {
            get
            {
                return _Events;
            }
            // The list behind EventListView, ordered newest first. InitEvents fills it in
            // descending CreatedTime order, and OnEventChangedHandler inserts new entries at index
            // 0 to keep that order.
            set
            {
                if (_Events == value)
                {
                    return;
                }

                _Events = value;
                OnPropertyChanged(nameof(Events));
            }
        }

        /// <summary>
        /// Event type rows read from the EventTypeModel table and searched by ResourceId for names,
        /// unit symbols and first letters. When the table starts empty, InitEventTypes fills this
        /// only later, inside the server callback.
        /// </summary>
        public EventTypeModel[] EventResources { set; get; }
        /// <summary>
        /// Lets UpdateEventLocation skip its database query when every listed event already has a
        /// location. InitEvents sets it, OnEventChangedHandler only ORs it to true, and
        /// UpdateEventLocation clears it.
        /// </summary>
        public bool HasEventWithoutLocation { set; get; }

        /// <summary>
        /// Reference for no event display
        /// </summary>
        private bool _NoEvent;

        /// <summary>
        /// No event binding
        /// </summary>
        public bool NoEvent
        {
            get
            {
                return _NoEvent;
            }
            // NoEvent and EventList are always set together as opposites, so exactly one of the
            // empty-state view and the list view is shown.
            set
            {
                if (_NoEvent == value)
                {
                    return;
                }

                _NoEvent = value;
                OnPropertyChanged(nameof(NoEvent));
            }
        }

        /// <summary>
        /// Reference for event list display
        /// </summary>
        private bool _EventList;

        /// <summary>
        /// Event list binding
        /// </summary>
        public bool EventList
        {
            get
            {
                return _EventList;
            }
            set
            {
                if (_EventList == value)
                {
                    return;
                }

                _EventList = value;
                OnPropertyChanged(nameof(EventList));
            }
        }

        /// <summary>
        /// Map Image url
        /// </summary>
        private ImageSource _OverallMap;

        /// <summary>
        /// Map image url
        /// </summary>
        public ImageSource OverallMap
        {
            get
            {
                return _OverallMap;
            }
            // Holds an image source for the overall map. Like the other image properties, it
            // notifies only when the reference changes.
            set
            {
                // Validation
                if (_OverallMap == value)
                {
                    return;
                }

                _OverallMap = value;
                OnPropertyChanged(nameof(OverallMap));
            }
        }

        /// <summary>
        /// Reference for recent map
        /// </summary>
        private ImageSource _RecentMap;

        /// <summary>
        /// Recent image map binding
        /// </summary>
        public ImageSource RecentMap
        {
            get
            {
                return _RecentMap;
            }
            set
            {
                // Validation
                if (_RecentMap == value)
                {
                    return;
                }

                _RecentMap = value;
                OnPropertyChanged(nameof(RecentMap));
            }
        }

        /// <summary>
        /// Reference for Camera icon
        /// </summary>
        private ImageSource _CameraIcon;

        /// <summary>
        /// Camera Icon binding
        /// </summary>
        public ImageSource CameraIcon
        {
            get
            {
                return _CameraIcon;
            }
            set
            {
                // Validation
                if (_CameraIcon == value)
                {
                    return;
                }

                _CameraIcon = value;
                OnPropertyChanged(nameof(CameraIcon));
            }
        }

        /// <summary>
        /// Reference for Add Event Icon
        /// </summary>
        private ImageSource _AddEventIcon;

        /// <summary>
        /// Add Event Icon binding
        /// </summary>
        public ImageSource AddEventIcon
        {
            get
            {
                return _AddEventIcon;
            }
            set
            {
                // Validation
                if (_AddEventIcon == value)
                {
                    return;
                }

                _AddEventIcon = value;
                OnPropertyChanged(nameof(AddEventIcon));
            }
        }

        /// <summary>
        /// Reference for Weather icon
        /// </summary>
        private ImageSource _WeatherIcon;

        /// <summary>
        /// Weather icon binding
        /// </summary>
        public ImageSource WeatherIcon
        {
            get
            {
                return _WeatherIcon;
            }
            set
            {
                // Validation
                if (_WeatherIcon == value)
                {
                    return;
                }

                _WeatherIcon = value;
                OnPropertyChanged(nameof(WeatherIcon));
            }
        }

        /// <summary>
        /// Backing value for CameraButtonState. Changing it swaps CameraIcon, which is the property
        /// that raises the change notification.
        /// </summary>
        private ButtonState _CameraButtonState;

        /// <summary>
        /// The state picks an icon: Active uses the plain file, Inactive the "_inactive" file and
        /// Focus the "_active" file. Device.OnPlatform's third argument is an empty string, so on
        /// that platform the icon source is empty. The same pattern holds for the add-event and
        /// weather buttons.
        /// </summary>
        public ButtonState CameraButtonState
        {
            get
            {
                return _CameraButtonState;
            }
            set
            {
                if (_CameraButtonState == value)
                {
                    return;
                }

                _CameraButtonState = value;
                if (_CameraButtonState == ButtonState.Active)
                {
                    CameraIcon = Device.OnPlatform<string>("btncamera.png", "btncamera.png", "");
                }
                else if (_CameraButtonState == ButtonState.Inactive)
                {
                    CameraIcon = Device.OnPlatform<string>("btncamera_inactive.png", "btncamera_inactive.png", "");
                }
                else if (_CameraButtonState == ButtonState.Focus)
                {
                    CameraIcon = Device.OnPlatform<string>("btncamera_active.png", "btncamera_active.png", "");
                }
            }
        }

        private ButtonState _AddEventButtonState;

        public ButtonState AddEventButtonState
        {
            get
            {
                return _AddEventButtonState;
            }
            set
            {
                if (_AddEventButtonState == value)
                {
                    return;
                }

                _AddEventButtonState = value;
                if (_AddEventButtonState == ButtonState.Active)
                {
                    AddEventIcon = Device.OnPlatform<string>("btnadd.png", "btnadd.png", "");
                }
                else if (_AddEventButtonState == ButtonState.Inactive)
                {
                    AddEventIcon = Device.OnPlatform<string>("btnadd_inactive.png", "btnadd_inactive.png", "");
                }
                else if (_AddEventButtonState == ButtonState.Focus)
                {
                    AddEventIcon = Device.OnPlatform<string>("btnadd_active.png", "btnadd_active.png", "");
                }
            }
        }

        private ButtonState _WeatherButtonState;

        public ButtonState WeatherButtonState
        {
            get
            {
                return _WeatherButtonState;
            }
            set
            {
                if (_WeatherButtonState == value)
                {
                    return;
                }

                _WeatherButtonState = value;
                if (_WeatherButtonState == ButtonState.Active)
                {
                    WeatherIcon = Device.OnPlatform<string>("btnweather.png", "btnweather.png", "");
                }
                else if (_WeatherButtonState == ButtonState.Inactive)
                {
                    WeatherIcon = Device.OnPlatform<string>("btnweather_inactive.png", "btnweather_inactive.png", "");
                }
                else if (_WeatherButtonState == ButtonState.Focus)
                {
                    WeatherIcon = Device.OnPlatform<string>("btnweather_active.png", "btnweather_active.png", "");
                }
            }
        }
                
        /// <summary>
        /// The status line, written as "N positions logged, M pending upload." by the constructor,
        /// PositionUpdated and the position upload job.
        /// </summary>
        private string _LocationStatus;

        public string LocationStatus
        {
            get
            {
                return _LocationStatus;
            }
            set
            {
                // Validation
                if (_LocationStatus == value)
                {
                    return;
                }

                _LocationStatus = value;
                OnPropertyChanged(nameof(LocationStatus));
            }
        }

        /// <summary>
        /// UpdateStatDisplay assigns a new LocationStatistics each time, so the reference check
        /// never suppresses those updates. It only skips assigning the same object twice.
        /// </summary>
        private LocationStatistics _OverallStats;

        public LocationStatistics OverallStats
        {
            get
            {
                return _OverallStats;
            }
            set
            {
                // For value Validation to prevent unnecessary layout change:
                if (_OverallStats == value)
                {
                    return;
                }

                _OverallStats = value;
                OnPropertyChanged(nameof(OverallStats));
            }
        }

        private LocationStatistics _RecentStats;

        public LocationStatistics RecentStats
        {
            get
            {
                return _RecentStats;
            }
            set
            {
                // For value Validation to prevent unnecessary layout change:
                if (_RecentStats == value)
                {
                    return;
                }

                _RecentStats = value;
                OnPropertyChanged(nameof(RecentStats));
            }
        }

        /// <summary>
        /// Font size for the statistics labels, set once in InitView from the platform: 9 on the
        /// first platform and 10 on the others.
        /// </summary>
        private int _StatFontSize;

        public int StatFontSize
        {
            get
            {
                return _StatFontSize;
            }
            set
            {
                // Validation
                if (_StatFontSize == value)
                {
                    return;
                }

                _StatFontSize = value;
                OnPropertyChanged(nameof(StatFontSize));
            }
        }

        /// <summary>
        /// MaxGraphPoint
        /// </summary>
        public readonly int MaxGraphPoint = 100;

        /// <summary>
        /// RecentMinute is the width, in minutes, of the "recent" window for RecentData and
        /// RecentStats; with 1, points older than one minute before now are dropped. MaxGraphPoint
        /// caps how many points each overall series keeps, and UpdateStats trims the oldest point
        /// once a series passes it.
        /// </summary>
        public int RecentMinute = 1;

        /// <summary>
        /// Gets or sets the log start time.
        /// </summary>
        /// <value>The log start time.</value>
        public DateTime LogStartTime { get; set; }

        /// <summary>
        /// Gets or sets the map.
        /// </summary>
        /// <value>The map.</value>
        public MapExtend Map { get; set; }

        /// <summary>
        /// Previouses the location.
        /// </summary>
        public GeoLocation PreviousLocation { get; set; }
        
        private DateTime MaxRecentTime { get; set; }
        /// <summary>
        /// Ensures RenderPositionCache rebuilds the charts only on the first OnAppearing. Later
        /// appearances keep the incrementally updated collections.
        /// </summary>
        private bool IsCacheRendered { get; set; }
        /// <summary>
        /// PositionUpdated ignores fixes until this is true, so points are not appended to charts
        /// that the first OnAppearing is about to rebuild.
        /// </summary>
        private bool InitCompleted { get; set; }

        /// <summary>
        /// Count of position rows with a PostedTime. The pending figure is the cache record count
        /// minus this value, clamped at zero.
        /// </summary>
        private int TotalUploaded { get; set; }

        private Syncfusion.SfChart.XForms.SfChart OverallChart { get; set; }
        private Syncfusion.SfChart.XForms.SfChart RecentChart { get; set; }
        /// <summary>
        /// Makes InitMapData run only once, even though OnAppearing calls it on every appearance.
        /// </summary>
        private bool HasInitMapData { get; set; }

        #region Views
        /// <summary>
        /// These view fields are filled by InitializeComponent through FindByName. Every method
        /// that touches them assumes the lookup found the element.
        /// </summary>
        private Image EngineImage;
        private Image EngineIcoImage;
        private Label EngineText;
        private Label EngineDesc;
        private Image LoggerImage;
        private Image LoggerIcoImage;
        private Label LoggerText;
        private Label LoggerDesc;
        private StackLayout MainContentWrapper;
        private Grid SummaryView;
        private Label LogStartTitle;
        private Grid GraphView;
        private Frame OverallFrame;
        private Frame RecentFrame;
        private Grid MiniMapView;
        private Frame OverallMapWrapper;
        private Label TouchExpandText;
        private ListView EventListView;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public MainPage()
        {
            // InitializeComponent must run first because the Init methods use the view fields.
            // Purging runs before InitPositions, so deleted rows never enter the cache.
            // InitEventTypes runs before InitEvents, which reads EventResources, and InitMap runs
            // before InitEvents, whose StartLogger call uses Map.
            InitializeComponent();

            // Initialise Data
            PerformPurging();
            InitPositions();
            InitView();
            InitMap();
            InitEventTypes();
            InitComponents();
            InitEvents();
            InitMessageListener();
            InitUploaderScheduler();

            // Makes the page itself the binding source, so XAML bindings resolve against the
            // properties defined here.
            BindingContext = this;
            Title = "DalleNo";

            // Overrides the default status set in InitView once there are logged positions. The
            // difference is clamped so it never shows a negative count; for example, 40 logged and
            // 45 counted as uploaded shows 0 pending.
            if (PositionCache.Positions != null && PositionCache.GetRecordCount() > 0)
            {
                var db = DbUtil.GetDb();
                TotalUploaded = db.Table<PositionModel>().Count(x => x.PostedTime != null);

                var pendingUpload = PositionCache.GetRecordCount() - TotalUploaded;
                pendingUpload = pendingUpload < 0 ? 0 : pendingUpload;
                LocationStatus = $"{PositionCache.GetRecordCount()} positions logged, {pendingUpload} pending upload.";
            }
        }

        /// <summary>
        /// Loads the XAML for this page and resolves each named element into its field. If a name
        /// is missing from the XAML, FindByName gives null for that field.
        /// </summary>
        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MainPage));
            EngineImage = this.FindByName<Image>("EngineImage");
            EngineIcoImage = this.FindByName<Image>("EngineIcoImage");
            EngineText = this.FindByName<Label>("EngineText");
            EngineDesc = this.FindByName<Label>("EngineDesc");
            LoggerImage = this.FindByName<Image>("LoggerImage");
            LoggerIcoImage = this.FindByName<Image>("LoggerIcoImage");
            LoggerText = this.FindByName<Label>("LoggerText");
            LoggerDesc = this.FindByName<Label>("LoggerDesc");
            MainContentWrapper = this.FindByName<StackLayout>("MainContentWrapper");
            SummaryView = this.FindByName<Grid>("SummaryView");
            LogStartTitle = this.FindByName<Label>("LogStartTitle");
            GraphView = this.FindByName<Grid>("GraphView");
            OverallFrame = this.FindByName<Frame>("OverallFrame");
            RecentFrame = this.FindByName<Frame>("RecentFrame");
            MiniMapView = this.FindByName<Grid>("MiniMapView");
            OverallMapWrapper = this.FindByName<Frame>("OverallMapWrapper");
            TouchExpandText = this.FindByName<Label>("TouchExpandText");
            EventListView = this.FindByName<ListView>("EventListView");
        }

        /// <summary>
        /// Builds the overall chart with three series (min, average, max) and the recent chart with
        /// one, then sets the default button states, status text, empty statistics and platform
        /// font size. UpdateImage runs first because it reads the engine and logger state flags
        /// into the views.
        /// </summary>
        public void InitView()
        {
            UpdateImage();

            OverallChart = InitChart(OverallFrame,
                                     Tuple.Create("MinData", "#888888"),
                                     Tuple.Create("AverageData", "#FF0000"),
                                     Tuple.Create("MaxData", "#888888"));

            RecentChart = InitChart(RecentFrame,
                                    Tuple.Create("RecentData", "#FF0000"));

            CameraButtonState = ButtonState.Inactive;
            AddEventButtonState = ButtonState.Inactive;
            WeatherButtonState = ButtonState.Inactive;
            LocationStatus = "Press the logger button to start logging.";

            OverallStats = new LocationStatistics(); // default values
            RecentStats = new LocationStatistics(); // default values
            StatFontSize = Device.OnPlatform<int>(9, 10, 10);
        }

        /// <summary>
        /// Runs on every appearance. Cache rendering and map setup are guarded so they happen once,
        /// while the menu messages are sent every time.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Process position cache
            if (!IsCacheRendered)
            {
                // Turns the cached positions into chart data once. The flag is set after this
                // call, so a later appearance does not wipe collections that PositionUpdated has
                // since extended.
                RenderPositionCache();
            }
            IsCacheRendered = true;
            InitCompleted = true;

            // Render map at the end
            InitMapData();

            // Handle size changed for graph display
            MainContentWrapper.SizeChanged -= OnMainContentSizeChanged;
            // Each handler is removed before it is added, so repeated appearances leave exactly
            // one subscription instead of stacking duplicates.
            MainContentWrapper.SizeChanged += OnMainContentSizeChanged;

            Settings.OnSettingsChanged -= OnSettingsChanged;
            Settings.OnSettingsChanged += OnSettingsChanged;

            MessagingCenter.Send<Message>(new Message(), "ChangeMapMenu");
            MessagingCenter.Send<MenuChangeMessage>(new MenuChangeMessage{Menu = MenuType.Logger}, "MenuChange");
        }

        /// <summary>
        /// Gives half the wrapper height to the map and charts, and each of them gets a quarter of
        /// the full height. For example, a height of 800 gives a chartHeight of 400, and the map
        /// and both charts are each asked for 200.
        /// </summary>
        public void OnMainContentSizeChanged(object d, EventArgs e)
        {
            var height = MainContentWrapper.Height;

            var chartHeight = height / 2;
            var graphHeight = chartHeight / 2;
            var mapHeight = chartHeight / 2;

            OverallMapWrapper.HeightRequest = mapHeight;
            OverallChart.HeightRequest = graphHeight;
            RecentChart.HeightRequest = graphHeight;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// The map shows the user but has scrolling and zooming turned off. Its IsLoggerOn starts
        /// from the global logger state, and UpdateMap reads it to decide whether to extend the
        /// track.
        /// </summary>
        public void InitMap()
        {
            Map = new MapExtend
            {
                IsShowingUser = true,
                HasScrollEnabled = false,
                HasZoomEnabled = false,
                IsLoggerOn = LoggerState.IsLoggerOn,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            OverallMapWrapper.Content = Map;
        }

        /// <summary>
        /// Draws the stored track once. With at least two cached locations, it adds the polyline
        /// and centres a 2 km radius on their mean latitude and longitude. Otherwise it uses the
        /// geo-locator's last known location, or leaves the region unchanged when there is none.
        /// </summary>
        public void InitMapData()
        {
            if (Map != null && !HasInitMapData)
            {
                // Render polyline if any
                var locations = PositionCache.GetGroupLocation();
                // Two points are needed for a line. For example, (10, 20) and (12, 22) give a
                // centre of (11, 21).
                if (locations.Length > 1)
                {
                    // Adding red colour line
                    Map.AddPolylines(locations);

                    // Zooming Map
                    var lat = locations.Average(x => x.Latitude);
                    var lng = locations.Average(x => x.Longitude);

                    Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(lat, lng), Distance.FromKilometers(2)));

                    // Seeds PreviousLocation so that UpdateMap's next segment continues from the
                    // end of the drawn track.
                    PreviousLocation = locations.Last();
                }
                else
                {
                    var loc = DependencyService.Get<IGeoLocator>().GetLastLocation();
                    if (loc != null)
                    {
                        Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(loc.Latitude, loc.Longitude), Distance.FromKilometers(2)));
                    }
                }

                // Set in both branches, so a missing last location is not retried on later
                // appearances.
                HasInitMapData = true;
            }
        }

        /// <summary>
        /// Each (property name, hex colour) pair becomes a FastLineSeries whose ItemsSource is
        /// bound by that name to this page, so replacing the collection swaps the plotted data. The
        /// chart and a tap-catching overlay are placed in a new grid that replaces the frame's
        /// content, so calling this again discards the previous chart. The returned chart must be
        /// stored, because OnSettingsChanged and OnMainContentSizeChanged work on the stored
        /// reference.
        /// </summary>
        public Syncfusion.SfChart.XForms.SfChart InitChart(Frame frame, params Tuple<string, string>[] propertyNames)
        {
            // Initialising Chart
            var chart = new Syncfusion.SfChart.XForms.SfChart();
            // The X axis is a hidden category axis, so points are spaced by position rather than
            // by value. The Y axis is numeric with outside ticks.
            chart.Title = new ChartTitle() { Text = "" };
            chart.PrimaryAxis = new CategoryAxis()
            {
                IsVisible = false,
            };
            chart.SecondaryAxis = new NumericalAxis()
            {
                TickPosition = AxisElementPosition.Outside,
            };

            chart.HeightRequest = 80;
            chart.HorizontalOptions = LayoutOptions.FillAndExpand;
            chart.VerticalOptions = LayoutOptions.FillAndExpand;

            // Initialising Chart
            chart.Title.Font = chart.Title.Font.WithSize(1);
            chart.SecondaryAxis.LabelStyle.Font = chart.SecondaryAxis.LabelStyle.Font.WithSize(Device.OnPlatform<int>(10, 16, 16));
            chart.SecondaryAxis.LabelStyle.LabelsPosition = AxisElementPosition.Inside;
            chart.SecondaryAxis.LabelStyle.Margin = new Thickness(-25, 0, 0, 0);

            // Applies the configured Y range. ChangeMinMax's prompt treats a blank entry as the
            // automatic range.
            if (chart.SecondaryAxis is NumericalAxis)
            {
                var axis = (NumericalAxis)chart.SecondaryAxis;
                axis.Minimum = Settings.GraphYMin;
                axis.Maximum = Settings.GraphYMax;
            }

            foreach (var name in propertyNames)
            {
                var colour = name.Item2;
                var fastLine = new FastLineSeries()
                {
                    Color = Color.FromHex(colour),
                    StrokeWidth = 2,
                };

                // The series gets this page as its binding context directly, so the binding path
                // resolves even before the chart is in the visual tree.
                fastLine.BindingContext = this;
                fastLine.SetBinding(FastLineSeries.ItemsSourceProperty, name.Item1);
                chart.Series.Add(fastLine);
            }

            // Add Invisible button to react
            var btnFrame = new Frame();
            // Added after the chart in the same grid cell, so it is drawn on top and receives
            // taps. An opacity of 0.05 keeps the chart visible underneath, and a single tap opens
            // ChangeMinMax.
            btnFrame.BackgroundColor = Color.White;
            btnFrame.Opacity = 0.05;

            var tapOnceSecond = new TapGestureRecognizer();
            tapOnceSecond.NumberOfTapsRequired = 1;
            tapOnceSecond.Tapped += ChangeMinMax;
            btnFrame.GestureRecognizers.Add(tapOnceSecond);

            var grid = new Grid();
            grid.Children.Add(chart);
            grid.Children.Add(btnFrame);

            frame.Content = grid;

            Console.WriteLine("Checking on the chart that is created. The width: " + chart.Width + " The height:" + chart.Height + " Vert option:" + chart.VerticalOptions);
            return chart;
        }

        public void InitEventTypes()
        {
            var db = DbUtil.GetDb();
            // Event types are fetched from the server only when the local table has none;
            // otherwise they load straight from the database. During the fetch an info toast is
            // shown and EventResources stays unset until the callback runs.
            if (!db.Table<EventTypeModel>().Any())
            {
                var notifier = DependencyService.Get<IToastNotificator>();
                notifier.Notify(ToastNotificationType.Info,
                                "Fetching Event Type",
                                "Fetching event type from server. Please wait...",
                                TimeSpan.FromSeconds(10));

                // The request returns without waiting. The success and failure handlers both move
                // onto the main thread before touching the database, dialogs or messages.
                var rq = Api.Call<EventType>().Get(new EventTypeGetRequestModel { includeM2M = false });
                rq.Success(data => {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Each response item becomes a bookmarked EventTypeModel. Only the first
                        // folder is kept, and the choices are joined with commas, so ["A","B"] is
                        // stored as "A,B".
                        if (data != null)
                        {
                            foreach (EventTypeGetResponseModel i in data)
                            {
                                db.Insert(new EventTypeModel
                                {
                                    ResourceId = i.EventTypeId,
                                    DataType = i.EventValueType.ToString(),
                                    Folder = i.Folders.FirstOrDefault(),
                                    Choices = string.Join(",", i.Choices),
                                    Min = i.MinValue,
                                    Max = i.MaxValue,
                                    SortOrder = i.SortOrder,
                                    UnitSymbol = i.UnitSymbol,
                                    CreatedTime = DateTime.Now,
                                    ShortName = i.EventName,
                                    Icon = null,
                                    Bookmark = true
                                });
                            }

                            db.SaveTransactionPoint();
                            db.Commit();
                        }
                        else
                        {
                            // Null data is treated like a failed request: an alert is shown and a
                            // Logout message is sent.
                            DisplayAlert("Event Retrieval Failed",
                                         "Fail to retrieve event type. Please try to login again.",
                                         "OK");

                            MessagingCenter.Send<LogoutMessage>(new LogoutMessage(), "Logout");
                        }

                        // The toast is hidden on both the success and null-data paths, and
                        // EventResources is reloaded from the table afterwards, so it holds
                        // whatever rows now exist.
                        notifier = DependencyService.Get<IToastNotificator>();
                        notifier.HideAll();
                        EventResources = db.Table<EventTypeModel>().ToArray();
                    });
                }).Fail(delegate (TelbeTra.WebService.FailResponseWrapper rsp)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        notifier = DependencyService.Get<IToastNotificator>();
                        notifier.HideAll();
                        DisplayAlert("Event Retrieval Failed",
                                     "Fail to retrieve event type. Please login again.",
                                     "OK");

                        MessagingCenter.Send<LogoutMessage>(new LogoutMessage(), "Logout");
                    });
                });

            }
            else
            {
                EventResources = db.Table<EventTypeModel>().ToArray();
            }
        }

        public void InitEvents()
        {
            Events = new ObservableCollection<EventData>();

            // Initialise Events
            var db = DbUtil.GetDb();
            // Soft-deleted rows (DeletedTime set) are left out. Those rows are handled by the
            // upload job's delete pass instead of being listed.
            var evts = db.Table<EventModel>().Where(x => x.DeletedTime == null).ToArray();
            var orderedEvts = evts.OrderByDescending(x => x.CreatedTime).ToArray();

            foreach (var evt in orderedEvts)
            {
                // A non-media event is listed only when its ResourceId matches a known type. The
                // type supplies the display name, the unit and the first letter of the short name.
                if (!evt.IsMedia)
                {
                    var res = EventResources.FirstOrDefault(x => x.ResourceId == evt.ResourceId);
                    if (res != null)
                    {
                        Events.Add(new EventData
                        {
                            EventId = evt.Id,
                            ServerEventId = evt.ServerEventId,
                            EventName = res.ShortName,
                            EventDate = evt.CreatedTime.ToString("dd MMM"),
                            EventTime = evt.CreatedTime.ToString("HH:mm"),
                            EventDateTime = evt.CreatedTime,
                            EventDetails = evt.Value,
                            EventUnit = res.UnitSymbol,
                            Letter = res.ShortName[0].ToString(),
                            Location = evt.LatLng,
                            UploadedTime = evt.PostedTime,
                            ResourceId = evt.ResourceId
                        });
                    }
                }
                else
                {
                    // Media events are always listed, as "Photo" with the letter "P" and a
                    // thumbnail scaled with the value 50. The media path becomes ImagePath on the
                    // first two platforms and an empty string on the third.
                    Events.Add(new EventData
                    {
                        EventId = evt.Id,
                        ServerEventId = evt.ServerEventId,
                        EventName = "Photo",
                        EventDate = evt.CreatedTime.ToString("dd MMM"),
                        EventTime = evt.CreatedTime.ToString("HH:mm"),
                        EventDateTime = evt.CreatedTime,
                        EventDetails = evt.Value,
                        Letter = "P",
                        Location = evt.LatLng,
                        UploadedTime = evt.PostedTime,
                        ResourceId = evt.ResourceId,
                        Image = DependencyService.Get<IBitmap2dConverter>().GetScaledImage(evt.MediaPath, 50),
                        ImagePath = Device.OnPlatform< string> (evt.MediaPath, evt.MediaPath, "")
                    });
                }
            }

            // Walks the events newest first and stops at the first log-on or log-off event. The
            // logger is restored only when log-on is the more recent of the two. For example,
            // newest-first [note, log-off, log-on] stops at log-off, so the logger stays off.
            bool hasLoggerOnEvt = false;
            foreach (var evt in orderedEvts)
            {
                if (evt.ResourceId == Constants.LogOnEventId)
                {
                    hasLoggerOnEvt = true;
                    LogStartTime = evt.CreatedTime;
                    break;
                }
                else if (evt.ResourceId == Constants.LogOffEventId)
                {
                    break;
                }
            }
            if (hasLoggerOnEvt)
            {
                // Passing false restarts the geo-locator without recording a new log-on event or
                // resetting LogStartTime, which was just taken from the stored event.
                StartLogger(false);
            }

            // Uses the same newest-first rule for engine start and stop, so the engine flag
            // reflects the last engine event of either kind.
            bool hasEngineOnEvt = false;
            foreach (var evt in orderedEvts)
            {
                if (evt.ResourceId == Constants.EngineStartEventId)
                {
                    hasEngineOnEvt = true;
                    break;
                }
                else if (evt.ResourceId == Constants.EngineStopEventId)
                {
                    break;
                }
            }
            if (hasEngineOnEvt)
            {
                StartEngine(false);
            }

            NoEvent = evts.Length == 0;
            EventList = !NoEvent;

            // Any listed event with an empty location makes the next position fix fill it in
            // through UpdateEventLocation.
            HasEventWithoutLocation = Events.Any(x => string.IsNullOrEmpty(x.Location));
        }

        /// <summary>
        /// Initialise previously saved positions
        /// </summary>
        public void InitPositions()
        {
            // Each series is assigned a new empty collection before any data is read, so the chart
            // bindings always have a collection to point at.
            OverallData = new ObservableCollection<DateTimeChartPoint>();
            RecentData = new ObservableCollection<DateTimeChartPoint>();
            MinData = new ObservableCollection<DateTimeChartPoint>();
            MaxData = new ObservableCollection<DateTimeChartPoint>();
            AverageData = new ObservableCollection<DateTimeChartPoint>();


            // The geo-locator's PurgeToDb is called before the table is read.
            DependencyService.Get<IGeoLocator>().PurgeToDb();

            // Initialise Geo-positions
            var db = DbUtil.GetDb();
            // Positions are read oldest first and turned into GeoLocation objects carrying their
            // group id and accuracy before PositionCache is initialised with them.
            var posns = db.Table<PositionModel>()
                          .OrderBy(x => x.CreatedTime)
                          .ToArray();
            var locs = posns.Select(x => new GeoLocation
                            {
                                Accuracy = x.Accuracy,
                                GroupId = x.GroupId,
                                Latitude = x.Latitude,
                                Longitude = x.Longitude,
                                Time = x.CreatedTime
                            }).ToArray();

            PositionCache.InitCache(locs, true);
            // Counted from the same rows loaded into the cache, so the constructor's pending
            // figure starts consistent with the cache.
            TotalUploaded = posns.Count(x => x.PostedTime != null);
        }

        public void InitUploaderScheduler()
        {
            // Locations are stored as "lat,lng". If both numbers were written with a comma decimal
            // separator, splitting gives four parts, which are rejoined: "12,5,34,7" becomes
            // "12.5" and "34.7". Two parts pass through unchanged, and any other count is returned
            // as is, so the Length check that follows rejects it.
            Func<string[], string[]> correctCulture = (x) =>
            {
                if (x.Length == 4)
                {
                    x = new string[]
                    {
                        x[0] + "." + x[1],
                        x[2] + "." + x[3]
                    };
                }

                return x;
            };

            // To Upload Event and Photo
            ThreadScheduler.Add(() =>
            {
                // The event job runs every Settings.UploaderSecond seconds, scaled to
                // milliseconds, and does nothing when no internet connection is reported.
                // Exceptions from one run are caught and logged so the schedule keeps running.
                var connIf = DependencyService.Get<IConnectivity>();
                var db = DbUtil.GetDb();
                
                try
                {
                    // Check connectivity
                    if (connIf.IsInternetAvailable())
                    {
                        // Upload new event
                        Action<EventData> uploadEvent = (evt) => {

                            // Events without a location are skipped until UpdateEventLocation
                            // assigns one, so they are picked up again on a later run.
                            if (string.IsNullOrEmpty(evt.Location))
                            {
                                return;
                            }

                            // Rejects coordinates that do not split into exactly two parts, even
                            // after the comma-separator correction.
                            var pos = correctCulture(evt.Location.Split(','));
                            if (pos.Length != 2)
                            {
                                return;
                            }

                            // IsUploading is set before the request starts, so the next run's
                            // filter skips this event while the request is in flight. The Always
                            // handler clears it whatever the outcome.
                            evt.IsUploading = true;

                            if (!evt.IsMedia)
                            {
                                // Coordinates are parsed and reformatted with the invariant
                                // culture, so "12.5" is sent as "12.5" on any device. The value is
                                // read again from the database row rather than the list entry, so
                                // an edited value is the one that is sent.
                                Api.Call<Event>().Post(new EventRequestModel
                                {
                                    EventTypeId = evt.ResourceId,
                                    Latitude = Convert.ToDouble(pos[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
                                    Longitude = Convert.ToDouble(pos[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
                                    Timestamp = DateTimeHelper.ToDateTimeOffsetFormat(evt.EventDateTime),
                                    Value = db.Table<EventModel>().FirstOrDefault(x => x.Id == evt.EventId)?.Value
                                })
                                .Success((serverEvt) =>
                                {
                                    // On success the server key is stored on both the list entry
                                    // and the database row. Setting UploadedTime and PostedTime
                                    // keeps the event out of later runs.
                                    evt.UploadedTime = DateTime.Now;
                                    evt.ServerEventId = serverEvt.EventKey.ToString();
                                    evt.IsUploading = false;

                                    // Mark as uploaded
                                    var eventModel = db.Table<EventModel>().FirstOrDefault(x => x.Id == evt.EventId);
                                    if (eventModel != null)
                                    {
                                        eventModel.ServerEventId = serverEvt.EventKey.ToString();
                                        eventModel.PostedTime = DateTime.Now;
                                        db.Update(eventModel);
                                        db.SaveTransactionPoint();
                                        db.Commit();
                                    }
                                })
                                .Fail((e) =>
                                {
                                    try
                                    {
                                        var eventModel = db.Table<EventModel>().FirstOrDefault(x => x.Id == evt.EventId);
                                        if (eventModel != null)
                                        {
                                            // FailCount is checked before it is incremented.
                                            // Starting from 0, the first four failures raise it to
                                            // 4, and the fifth failure removes the event from both
                                            // the list and the database.
                                            if (eventModel.FailCount > 3)
                                            {
                                                Events.Remove(evt);
                                                db.Delete(eventModel);
                                            }
                                            else
                                            {
                                                eventModel.FailCount = eventModel.FailCount + 1;
                                                db.Update(eventModel);
                                            }
                                            db.SaveTransactionPoint();
                                            db.Commit();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("Fail error fail callback", ex.Message);
                                    }

                                    evt.IsUploading = false;
                                })
                                .Always(e => evt.IsUploading = false);
                            }
                            else
                            {
                                // The whole photo file is read into memory and sent with its
                                // coordinates and timestamp. If the file cannot be opened, the
                                // exception reaches the job's outer catch.
                                byte[] bytes = null;
                                using (var memory = new MemoryStream())
                                {
                                    using (var fs = new FileStream(evt.ImagePath, FileMode.Open, FileAccess.Read))
                                    {
                                        var bin = new byte[fs.Length];
                                        fs.Read(bin, 0, (int)fs.Length);
                                        memory.Write(bin, 0, (int)fs.Length);
                                        bytes = memory.ToArray();
                                    }
                                }

                                Api.Call<Picture>().Post(new PictureRequestModel {
                                    Latitude = Convert.ToDouble(pos[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
                                    Longitude = Convert.ToDouble(pos[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
                                    Timestamp = DateTimeHelper.ToDateTimeOffsetFormat(evt.EventDateTime)
                                }, bytes)
                                .Success((serverEvt) =>
                                {
                                    evt.UploadedTime = DateTime.Now;
                                    evt.IsUploading = false;

                                    // Mark as uploaded
                                    var eventModel = db.Table<EventModel>().FirstOrDefault(x => x.Id == evt.EventId);
                                    // The picture id is stored on the database row as
                                    // ServerEventId. deleteEvt later parses it as a Guid, while
                                    // ordinary events carry a numeric key.
                                    if (eventModel != null) {
                                        eventModel.ServerEventId = serverEvt.PictureId.ToString();
                                        eventModel.PostedTime = DateTime.Now;
                                        db.Update(eventModel);
                                        db.SaveTransactionPoint();
                                        db.Commit();
                                    }
                                })
                                .Fail((e) =>
                                {
                                    var eventModel = db.Table<EventModel>().FirstOrDefault(x => x.Id == evt.EventId);
                                    if (eventModel != null)
                                    {
                                        // Failed photo uploads follow the same rule as events:
                                        // after four recorded failures, the next failure deletes
                                        // the row and removes the list entry.
                                        if (eventModel.FailCount > 3)
                                        {
                                            Events.Remove(evt);
                                            db.Delete(eventModel);
                                        }
                                        else
                                        {
                                            eventModel.FailCount = eventModel.FailCount + 1;
                                            db.Update(eventModel);
                                        }
                                        db.SaveTransactionPoint();
                                        db.Commit();
                                    }

                                    evt.IsUploading = false;
                                })
                                .Always(e => evt.IsUploading = false);
                            }
                        };

                        // Update Event
                        Action<EventData> updateEvent = (evt) => {

                            // Update applies to events that already have a server id but whose
                            // UploadedTime was cleared, for example by the edit callback in
                            // OnEventTapped.
                            if (string.IsNullOrEmpty(evt.Location))
                            {
                                return;
                            }

                            var pos = correctCulture(evt.Location.Split(','));
                            if (pos.Length != 2)
                            {
                                return;
                            }

                            // Without a server key there is nothing to update. The caller only
                            // sends events with a server id down this path.
                            if (evt.ServerEventId == null)
                            {
                                return;
                            }

                            evt.IsUploading = true;

                            // The stored server id is parsed as a long for the event key. A
                            // failure changes neither the flags nor the row, so the event is sent
                            // again on the next run.
                            Api.Call<Event>().Update(new EventRequestModel
                            {
                                EventKey = evt.ServerEventId.ToLong().Value,
                                EventTypeId = evt.ResourceId,
                                Latitude = Convert.ToDouble(pos[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
                                Longitude = Convert.ToDouble(pos[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
                                Timestamp = DateTimeHelper.ToDateTimeOffsetFormat(evt.EventDateTime),
                                Value = db.Table<EventModel>().FirstOrDefault(x => x.Id == evt.EventId)?.Value
                            })
                            .Success((serverEvt) =>
                            {
                                evt.UploadedTime = DateTime.Now;
                                evt.IsUploading = false;

                                // Mark as uploaded
                                var eventModel = db.Table<EventModel>().FirstOrDefault(x => x.Id == evt.EventId);
                                if (eventModel != null)
                                {
                                    eventModel.PostedTime = DateTime.Now;
                                    db.Update(eventModel);
                                    db.SaveTransactionPoint();
                                    db.Commit();
                                }
                            })
                            .Fail((e) => { Console.WriteLine("Update fail?", "Why YOU fail??"); })
                            .Always(e => evt.IsUploading = false);

                        };

                        // Deletion callback
                        Action<EventModel> deleteEvt = (evt) =>
                        {
                            // When the server id is null the event never reached the server, so
                            // deleting it locally is enough; else the local row is deleted once the
                            // server has deleted its copy, and a failed request is sent again.
                            var serverEventId = evt.ServerEventId;
                            Action deleteLocal = () =>
                            {
                                db.Delete(evt);
                                db.SaveTransactionPoint();
                                db.Commit();
                            };

                            if (serverEventId == null)
                            {
                                deleteLocal();
                                return;
                            }
                            
                            // The id format depends on the kind of event: photos are deleted by
                            // Guid (the PictureId saved at upload), and other events by their
                            // numeric EventKey.
                            if (evt.IsMedia)
                            {
                                Api.Call<Picture>().Delete(serverEventId.ToGuid().Value)
                                    .Success(serverEvt => deleteLocal());
                            }
                            else
                            {
                                Api.Call<Event>().Delete(new EventRequestModel
                                {
                                    EventKey = serverEventId.ToLong().Value
                                })
                                .Success(serverEvt => deleteLocal());
                            }
                        };

                        // Handle all event
                        var nonUploadings = Events.Where(x => !x.IsUploading && !x.UploadedTime.HasValue)
                                                  .ToArray();

                        // The list is copied to an array first, so failure callbacks that remove
                        // entries from Events do not disturb this loop. A missing server id means
                        // the event is new and is posted; otherwise it is updated.
                        foreach (var evt in nonUploadings)
                        {
                            if (evt.ServerEventId == null)
                            {
                                uploadEvent(evt);
                            }
                            else
                            {
                                updateEvent(evt);
                            }
                        }

                        // Handle events with status to be deleted
                        var evtsToDelete = db.Table<EventModel>()
                                             .Where(x => x.DeletedTime != null)
                                             .ToArray();

                        // Deletions come from the database rather than from Events, because
                        // OnEventTapped removes the entry from the list as soon as it marks
                        // DeletedTime.
                        foreach (var evt in evtsToDelete)
                        {
                            deleteEvt(evt);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Upload event error", e.Message);
                }
            }, Settings.UploaderSecond * 1000);
            
            // To Upload Positions
            var isPositionUploading = false;
            // The captured flag is shared by every run of this job. It is set before the request
            // and cleared only in Always, so while a slow upload is in flight the next run returns
            // at once instead of sending the same unposted rows again.
            ThreadScheduler.Add(() =>
            {
                // Prevent import on top
                if (isPositionUploading)
                {
                    return;
                }

                var connIf = DependencyService.Get<IConnectivity>();
                var db = DbUtil.GetDb();

                try
                {
                    // Check connectivity
                    if (connIf.IsInternetAvailable())
                    {
                        // Get Position(s) from db
                        var positionModels = db.Table<PositionModel>()
                                           .Where(x => x.PostedTime == null)
                                           .ToArray();

                        // Every unposted row is sent in one request. Positions are formatted as
                        // invariant "lat,lng" strings, with a parallel array of creation times in
                        // the same order.
                        if (positionModels.Length > 0)
                        {
                            var positions = positionModels.Select(x => x.Latitude.ToString(CultureInfo.InvariantCulture)
                                                         + "," + x.Longitude.ToString(CultureInfo.InvariantCulture))
                                                  .ToArray();
                            var times = positionModels.Select(x => x.CreatedTime).ToArray();

                            isPositionUploading = true;

                            Api.Call<Positions>().Post(new PositionsRequestModel
                            {
                                Positions = positions,
                                Times = times
                            })
                            .Success((x) =>
                            {
                                // Unless every entry failed, all the rows that were sent are
                                // marked posted. For example, sending 10 with 2 failures marks all
                                // 10 as posted and adds 2 to SystemModel.FailPositions. With 10
                                // failures out of 10, nothing is marked, the count grows by 10,
                                // and the rows are sent again on the next run.
                                if (x.FailEntries < positions.Length) {
                                    //  Update Positions on success.
                                    foreach (var p in positionModels)
                                    {
                                        p.PostedTime = DateTime.Now;
                                        db.Update(p);
                                    }
                                    db.SaveTransactionPoint();
                                    db.Commit();
                                }

                                // Handle fails
                                if (x.FailEntries > 0)
                                {
                                    var sysModel = db.Table<SystemModel>().FirstOrDefault();
                                    if (sysModel != null)
                                    {
                                        sysModel.FailPositions += x.FailEntries;
                                        db.Update(sysModel);
                                        db.SaveTransactionPoint();
                                        db.Commit();
                                    }
                                }

                                // Label update
                                TotalUploaded = db.Table<PositionModel>().Count(p => p.PostedTime != null);
                                // The uploaded count is read again from the database, so the
                                // status line's pending figure reflects the rows just marked.
                                var pendingUpload = PositionCache.GetRecordCount() - TotalUploaded;
                                pendingUpload = pendingUpload < 0 ? 0 : pendingUpload;
                                LocationStatus = $"{PositionCache.GetRecordCount()} positions logged, {pendingUpload} pending upload.";
                            })
                            .Always(x => isPositionUploading = false);
                        }
                        
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Upload event error", e.Message);
                }
            }, Settings.UploaderSecond * 1000);

            // Update duration
            ThreadScheduler.Add(() => {
                // Refreshes the title every 30 seconds while logging. Whole hours come from
                // TotalHours and the remaining minutes from Minutes, so 125 minutes shows "2h 5m".
                // The label is only written inside BeginInvokeOnMainThread.
                if (LoggerState.IsLoggerOn){
                    var duration = $"{(int)(DateTime.Now - LogStartTime).TotalHours}h {(DateTime.Now - LogStartTime).Minutes}m";
                    Device.BeginInvokeOnMainThread(()=> {
                        LogStartTitle.Text = "SINCE LOG START (" + duration + ")";
                    });
                }else{
                    // When the logger is off, the plain title is written back only when the text
                    // differs, which avoids posting to the main thread on every run.
                    if (LogStartTitle.Text != "SINCE LOG START")
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            LogStartTitle.Text = "SINCE LOG START";
                        });
                    }
                }
            }, 30000);
        }

        public void InitComponents()
        {
            // Registers PositionUpdated with the platform geo-locator. That method ignores fixes
            // until InitCompleted is set and while the logger is off.
            DependencyService.Get<IGeoLocator>().AddPositionListener(PositionUpdated);
        }

        public void InitMessageListener()
        {
            // The "EventChanged" messages come from AddEvent, AddImageEvent and PositionUpdated.
            // They keep Events in step with database inserts and updates.
            MessagingCenter.Subscribe<EventChangedMessage>(this, "EventChanged", OnEventChangedHandler);
        }

        public void RenderPositionCache()
        {
            // Takes the newest MaxGraphPoint statistics of the current group by sorting descending
            // and taking them, then sorts them back to oldest first for plotting. The x values are
            // indices 0 to n-1.
            var stats = PositionCache.GetCurrentGroupStats()
                                     .OrderByDescending(x => x.Time)
                                     .Take(MaxGraphPoint)
                                     .ToArray();
            OverallData = new ObservableCollection<DateTimeChartPoint>();
            foreach (var stat in stats.OrderBy(x => x.Time))
            {
                OverallData.Add(new DateTimeChartPoint(OverallData.Count, stat.Speed));
            }

            // Applies the same newest-first cap to statistics from the last RecentMinute minutes
            // only.
            var recentStats = PositionCache.GetCurrentGroupStats(DateTime.Now.AddMinutes(-RecentMinute))
                                           .OrderByDescending(x => x.Time)
                                           .Take(MaxGraphPoint);
            RecentData = new ObservableCollection<DateTimeChartPoint>();
            foreach (var stat in recentStats.OrderBy(x => x.Time))
            {
                RecentData.Add(new DateTimeChartPoint(RecentData.Count, stat.Speed));
            }

            // Summary rendering
            double? minSpeedVal = null;
            // Builds the running series over OverallData. The first point only seeds the values,
            // so the series start at index 1. For speeds 4, 2, 6: index 1 gives min 2, max 4, avg
            // 3; index 2 gives min 2, max 6, avg 4.
            double? maxSpeedVal = null;
            double? totalSpeedVal = null;
            double? averageSpeedVal = null;

            MinData = new ObservableCollection<DateTimeChartPoint>();
            MaxData = new ObservableCollection<DateTimeChartPoint>();
            AverageData = new ObservableCollection<DateTimeChartPoint>();

            for (var i = 0; i < OverallData.Count; i ++)
            {
                var point = OverallData[i].YValue;
                // All three accumulators are null only before the first point, so this branch runs
                // only when i is 0.
                if (!minSpeedVal.HasValue || !maxSpeedVal.HasValue || !averageSpeedVal.HasValue)
                {
                    minSpeedVal = point;
                    maxSpeedVal = point;
                    averageSpeedVal = point;
                    totalSpeedVal = point;
                }
                else
                {
                    if (point < minSpeedVal) minSpeedVal = point;
                    if (point > maxSpeedVal) maxSpeedVal = point;
                    totalSpeedVal += point;
                    // The running total is divided by the number of points seen so far, i + 1,
                    // which gives the mean from the start of OverallData up to index i.
                    averageSpeedVal = totalSpeedVal / (i + 1);

                    MinData.Add(new DateTimeChartPoint(i, minSpeedVal.Value));
                    MaxData.Add(new DateTimeChartPoint(i, maxSpeedVal.Value));
                    AverageData.Add(new DateTimeChartPoint(i, averageSpeedVal.Value));
                }
            }

            // Summary statistics are computed directly from PositionCache, not from the chart
            // collections built here.
            UpdateStatDisplay();
        }

        public void StartEngine(bool addEvent = true)
        {
            EngineState.IsEngineOn = true;
            UpdateImage();

            // InitEvents passes false when restoring state from stored events, so no duplicate
            // engine-start event is recorded. A user tap records one at the group's latest
            // location.
            if (addEvent)
            {
                var evtModel = EventResources.FirstOrDefault(x => x.ResourceId == Constants.EngineStartEventId);
                if (evtModel != null)
                {
                    AddEvent(evtModel.ResourceId, PositionCache.GetGroupLatestLocation(), string.Empty);
                }
            }
        }

        /// <summary>
        /// Always records an engine-stop event when that event type is known. OnEngineClicked calls
        /// it only while the engine is on.
        /// </summary>
        public void StopEngine()
        {
            EngineState.IsEngineOn = false;
            UpdateImage();


            var evtModel = EventResources.FirstOrDefault(x => x.ResourceId == Constants.EngineStopEventId);
            if (evtModel != null)
            {
                AddEvent(evtModel.ResourceId, PositionCache.GetGroupLatestLocation(), string.Empty);
            }
        }

        public void StartLogger(bool addEvent = true)
        {
            LoggerState.IsLoggerOn = true;
            UpdateImage();

            AddEventButtonState = ButtonState.Active;
            CameraButtonState = ButtonState.Active;
            WeatherButtonState = ButtonState.Active;

            // Clears the old track and PreviousLocation, so UpdateMap's first fix after starting
            // only sets a new starting point instead of joining it to the previous session.
            Map.ClearPolyline();
            PreviousLocation = null;
            Map.IsLoggerOn = true;

            // Only a user start records events, resets LogStartTime and may open a new segment. A
            // restore from InitEvents just restarts the geo-locator.
            if (addEvent)
            {
                var evtModel = EventResources.FirstOrDefault(x => x.ResourceId == Constants.LogOnEventId);
                if (evtModel != null)
                {
                    // The log-on event is saved without a location and kept as pending.
                    // PositionUpdated fills in its LatLng from the first fix flagged as a record.
                    _pendingStartLogEvt = AddEvent(evtModel.ResourceId, null, string.Empty);

                    // Scans Events newest first for the latest segment event. If a stop-log event
                    // is more recent than any start-log event, the last segment is closed, and a
                    // new segment is opened without asking.
                    var hasCloseSegmentEvt = false;
                    var evts = Events.ToArray();
                    foreach (var evt in evts)
                    {
                        if (evt.ResourceId == Constants.StopLogEventId)
                        {
                            hasCloseSegmentEvt = true;
                            break;
                        }
                        if (evt.ResourceId == Constants.StartLogEventId)
                        {
                            break;
                        }
                    }

                    // When the last segment is still open and the setting says Ask, the user
                    // chooses. Yes records a pending start-log event, switches to a new group id
                    // and empties every series. In both cases the geo-locator starts only after
                    // the dialog closes, using the current group id.
                    if (!hasCloseSegmentEvt && Settings.StartSegment == StartSegmentAction.Ask)
                    {
                        var task = DisplayAlert("Start New Logbook Segment",
                                      "Do you want to start a new logbook segment? (If there is a currently open segment, it will be closed)",
                                      "Yes", "No");

                        task.ContinueWith(t =>
                        {
                            if (t.Result)
                            {
                                var segevtModel = EventResources.FirstOrDefault(x => x.ResourceId == Constants.StartLogEventId);
                                _pendingStartSegmentEvt = AddEvent(segevtModel.ResourceId, null, string.Empty);
                                PositionCache.NewGroupId();
                                OverallData = new ObservableCollection<DateTimeChartPoint>();
                                MinData = new ObservableCollection<DateTimeChartPoint>();
                                MaxData = new ObservableCollection<DateTimeChartPoint>();
                                AverageData = new ObservableCollection<DateTimeChartPoint>();
                                RecentData = new ObservableCollection<DateTimeChartPoint>();
                            }
                            DependencyService.Get<IGeoLocator>().StartLogger(PositionCache.CurrentGroupId);
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        // Reached when the last segment was closed or the setting is not Ask. A
                        // new group id is taken before the start-log event and the geo-locator
                        // start, so every new fix belongs to the new segment.
                        PositionCache.NewGroupId();
                        var evt = EventResources.FirstOrDefault(x => x.ResourceId == Constants.StartLogEventId);
                        _pendingStartSegmentEvt = AddEvent(evt.ResourceId, null, string.Empty);

                        OverallData = new ObservableCollection<DateTimeChartPoint>();
                        MinData = new ObservableCollection<DateTimeChartPoint>();
                        MaxData = new ObservableCollection<DateTimeChartPoint>();
                        AverageData = new ObservableCollection<DateTimeChartPoint>();
                        RecentData = new ObservableCollection<DateTimeChartPoint>();
                        DependencyService.Get<IGeoLocator>().StartLogger(PositionCache.CurrentGroupId);
                    }
                }

                // The duration job measures from this time. The title is reset at once instead of
                // waiting up to 30 seconds for the next run.
                LogStartTime = DateTime.Now;
                LogStartTitle.Text = "SINCE LOG START (0h 0m)";
            }
            else
            {
                DependencyService.Get<IGeoLocator>().StartLogger(PositionCache.CurrentGroupId);
            }
        }

        public void StopLogger()
        {
            LoggerState.IsLoggerOn = false;
            UpdateImage();

            // The geo-locator stops before the state flags and button icons change. Map.IsLoggerOn
            // is set to false, so UpdateMap stops extending the track.
            DependencyService.Get<IGeoLocator>().StopLogger();

            AddEventButtonState = ButtonState.Inactive;
            CameraButtonState = ButtonState.Inactive;
            WeatherButtonState = ButtonState.Inactive;
            Map.IsLoggerOn = false;


            // The log-off event gets the group's latest location directly. The segment questions
            // are asked only when the log-off type exists in EventResources.
            var evtModel = EventResources.FirstOrDefault(x => x.ResourceId == Constants.LogOffEventId);
            if (evtModel != null)
            {
                AddEvent(evtModel.ResourceId, PositionCache.GetGroupLatestLocation(), string.Empty);

                // Ask prompts the user to close the segment and AlwaysClose closes it at once.
                // Closing records a stop-log event at the latest location and switches to a new
                // group id. Other settings leave the segment open for the next start.
                if (Settings.StopSegment == StopSegmentAction.Ask)
                {
                    var task = DisplayAlert("Close Segment",
                                  "Do you want to close current logbook segment?",
                                  "Yes", "No");

                    task.ContinueWith(t =>
                    {
                        if (t.Result)
                        {
                            var stopEvt = EventResources.FirstOrDefault(x => x.ResourceId == Constants.StopLogEventId);
                            AddEvent(stopEvt.ResourceId, PositionCache.GetGroupLatestLocation(), string.Empty);
                            PositionCache.NewGroupId();
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else if (Settings.StopSegment == StopSegmentAction.AlwaysClose)
                {
                    var stopEvt = EventResources.FirstOrDefault(x => x.ResourceId == Constants.StopLogEventId);
                    AddEvent(stopEvt.ResourceId, PositionCache.GetGroupLatestLocation(), string.Empty);
                    PositionCache.NewGroupId();
                }
            }
        }

        public void PerformPurging()
        {
            try
            {
                var db = DbUtil.GetDb();
                // Only positions that are both older than PurgingDays and already posted are
                // deleted. With 7 days, a posted row from 8 days ago is removed, while an unposted
                // row from 30 days ago is kept.
                var expiredTime = DateTime.Now.AddDays(-Settings.PurgingDays);

                // Do purging
                var posToPurge = db.Table<PositionModel>().Where(x => x.CreatedTime <= expiredTime
                                                                    && x.PostedTime != null).ToArray();

                // Errors are logged and not rethrown, so a purging problem does not stop the
                // constructor.
                if (posToPurge.Length > 0)
                {
                    foreach (var pos in posToPurge)
                    {
                        db.Delete(pos);
                    }

                    db.SaveTransactionPoint();
                    db.Commit();
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Error while purging: " + e.Message);
            }

        }

        public void UpdateImage()
        {
            // Reflects the global engine and logger flags in the views. "On" shows the active
            // image, a pause icon, white text and a "Touch to stop" hint; "off" shows the inactive
            // image, a play icon and black text.
            EngineImage.Source = EngineState.IsEngineOn ? Device.OnPlatform<string>("engine_active.png", "engine_active.png", "") : Device.OnPlatform<string>("engine_inactive.png", "engine_inactive.png", "");
            LoggerImage.Source = LoggerState.IsLoggerOn ? Device.OnPlatform<string>("logger_active.png", "logger_active.png", "") : Device.OnPlatform<string>("logger_inactive.png", "logger_inactive.png", "");

            EngineIcoImage.Source = EngineState.IsEngineOn ? Device.OnPlatform<string>("ico_pause.png", "ico_pause.png", "") : Device.OnPlatform<string>("ico_play.png", "ico_play.png", "");
            LoggerIcoImage.Source = LoggerState.IsLoggerOn ? Device.OnPlatform<string>("ico_pause.png", "ico_pause.png", "") : Device.OnPlatform<string>("ico_play.png", "ico_play.png", "");

            EngineText.TextColor = EngineState.IsEngineOn ? Color.White : Color.Black;
            EngineDesc.TextColor = EngineState.IsEngineOn ? Color.White : Color.Black;

            EngineText.Text = EngineState.IsEngineOn ? "ENGINE IS ON" : "ENGINE IS OFF";
            EngineDesc.Text = EngineState.IsEngineOn ? "Touch to stop engine" : "Touch to start engine";

            EngineText.FontSize = 12;

            LoggerText.TextColor = LoggerState.IsLoggerOn ? Color.White : Color.Black;
            LoggerDesc.TextColor = LoggerState.IsLoggerOn ? Color.White : Color.Black;

            LoggerText.Text = LoggerState.IsLoggerOn ? "LOGGER IS ON" : "LOGGER IS OFF";
            LoggerDesc.Text = LoggerState.IsLoggerOn ? "Touch to stop logger" : "Touch to start logger";

            LoggerText.FontSize = 12;
        }

        public void UpdateStatDisplay()
        {
            // For overall data
            var stats = PositionCache.GetCurrentGroupStats();
            // Overall figures cover every statistic of the current group: the min, max and mean of
            // Speed, the summed Distance, the bearing of the latest step, and the straight-line
            // distance in miles from the first step's start to the last step's end. With no
            // statistics, the previous OverallStats stays.
            if (stats.Length > 0)
            {
                var prevLoc = stats[0].From;
                var lastLoc = stats[stats.Length - 1].To;
                var latestStat = stats[stats.Length-1];

                OverallStats = new LocationStatistics
                {
                    MaxSpeedVal = stats.Max(x => x.Speed),
                    MinSpeedVal = stats.Min(x => x.Speed),
                    AverageSpeedVal = stats.Average(x => x.Speed),
                    DistanceVal = stats.Sum(x => x.Distance),
                    HeadingVal = latestStat.To.Bearing(latestStat.From),
                    CrowDistanceVal = lastLoc.Distance(prevLoc, GeoDistanceUnit.Miles)
                };
            }

            // For recent data
            var recentStats = PositionCache.GetCurrentGroupStats(DateTime.Now.AddMinutes(-RecentMinute));
            // The recent figures use only statistics from the last RecentMinute minutes. When
            // there are none, RecentStats keeps its last value.
            if (recentStats.Length > 0)
            {
                var prevLoc = recentStats[0].From;
                var lastLoc = recentStats[recentStats.Length - 1].To;
                var latestStat = stats[stats.Length - 1];

                RecentStats = new LocationStatistics
                {
                    MaxSpeedVal = recentStats.Max(x => x.Speed),
                    MinSpeedVal = recentStats.Min(x => x.Speed),
                    AverageSpeedVal = recentStats.Average(x => x.Speed),
                    DistanceVal = recentStats.Sum(x => x.Distance),
                    HeadingVal = latestStat.To.Bearing(latestStat.From),
                    CrowDistanceVal = lastLoc.Distance(prevLoc, GeoDistanceUnit.Miles)
                };
            }
        }

        public void UpdateStats()
        {
            try
            {
                // Appends only the newest statistic, and only when its speed is below
                // Constants.MaxKtsSpeedAllowed, so readings at or above that limit never reach the
                // charts.
                var latestStat = PositionCache.GetLatestStats();
                if (latestStat != null && latestStat.Speed < Constants.MaxKtsSpeedAllowed)
                {
                    OverallData.Add(new DateTimeChartPoint(OverallData.Count, latestStat.Speed));

                    // The oldest point is removed once the count passes MaxGraphPoint, so the
                    // series holds at most 100 points.
                    if (OverallData.Count > MaxGraphPoint)
                    {
                        OverallData.Remove(OverallData[0]);
                    }

                    var minVal = OverallData.Min(x => x.YValue);
                    var maxVal = OverallData.Max(x => x.YValue);
                    var avgVal = OverallData.Average(x => x.YValue);

                    // Min, max and average are recomputed over the whole OverallData window. New
                    // points are added only when min and max differ, so nothing is added while
                    // every speed in the window is equal, for example all zero at rest.
                    if (minVal != maxVal)
                    {
                        MinData.Add(new DateTimeChartPoint(MinData.Count, minVal));
                        if (MinData.Count > MaxGraphPoint)
                        {
                            MinData.Remove(MinData[0]);
                        }

                        MaxData.Add(new DateTimeChartPoint(MaxData.Count, maxVal));
                        if (MaxData.Count > MaxGraphPoint)
                        {
                            MaxData.Remove(MaxData[0]);
                        }

                        AverageData.Add(new DateTimeChartPoint(AverageData.Count, avgVal));
                        if (AverageData.Count > MaxGraphPoint)
                        {
                            AverageData.Remove(AverageData[0]);
                        }
                    }
                }

                if (latestStat != null && latestStat.Speed < Constants.MaxKtsSpeedAllowed)
                {
                    RecentData.Add(new DateTimeChartPoint(RecentData.Count, latestStat.Speed) { Time = latestStat.Time });
                    // The recent series keeps only points whose Time lies within RecentMinute of
                    // now. Older ones are removed after each append.
                    var recentToRemove = RecentData.Where(x => x.Time < DateTime.Now.AddMinutes(-RecentMinute)).ToArray();
                    foreach (var x in recentToRemove)
                    {
                        RecentData.Remove(x);
                    }
                }

                // Any exception in this method is swallowed, so a failure here does not stop the
                // map and event-location updates that PositionUpdated runs next.
                UpdateStatDisplay();
            }
            catch { }
        }

        public void UpdateMap(GeoLocation location)
        {
            // The first fix after a reset only becomes the starting point, because a segment needs
            // two ends.
            if (PreviousLocation == null)
            {
                PreviousLocation = location;
                return;
            }

            if (Map != null)
            {
                // A segment from the previous fix to the current one is drawn only while the map's
                // logger flag is on. The map still recentres on every fix, with a radius of 0.5
                // km.
                if (Map.IsLoggerOn)
                {
                    Map.AddPolylines(new[] { PreviousLocation, location });
                }
                PreviousLocation = location;
                Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude), Distance.FromKilometers(0.5)));
            }
        }

        public ImageSource DrawMap(int width, int height, GeoLocation[] positions)
        {
            // The drawing is deferred: the stream delegate runs when the image source is loaded.
            // Positions are projected to pixel coordinates and scaled into the bitmap.
            var data = Xamarin.Forms.ImageSource.FromStream(() =>
            {
                var bitmap = new Bitmap2d(width, height);
                bitmap.Invert = true;
                var xyPositions = positions.Select(p => p.ConvertXY(width, height)).ToArray();

                // With no positions, the delegate returns a null stream.
                if (xyPositions.Length == 0)
                {
                    return null;
                }

                var minX = xyPositions.Min(x => x.X);
                var minY = xyPositions.Min(x => x.Y);
                var maxX = xyPositions.Max(x => x.X);
                var maxY = xyPositions.Max(x => x.Y);

                // There is a horizontal margin of 10 px and a vertical margin of 5 px. For a 200
                // px wide bitmap, convX is 180 / (maxX - minX), so the leftmost point lands at x =
                // 10 and the rightmost at x = 190.
                var padding = 10;
                var vertPadding = 5;

                // The product is zero when every point shares one X or one Y. In that case nothing
                // is drawn and the converted bitmap is returned blank.
                if ((minX - maxX) * (minY - maxY) != 0)
                {
                    PointF prevPoint = null;
                    foreach (var pos in xyPositions)
                    {
                        var convX = (bitmap.Width - padding * 2) / (maxX - minX);
                        var convY = (bitmap.Height - vertPadding * 2) / (maxY - minY);
                        var x = (int)Math.Round((pos.X - minX) * convX) + padding;
                        var y = (int)Math.Round((pos.Y - minY) * convY) + vertPadding;

                        // The first point is plotted as a single pixel. Each later point is joined
                        // to the previous one with LineTo, and any pixel outside the bitmap is
                        // skipped.
                        if (prevPoint == null)
                        {
                            if (x >= 0 && y >= 0 && x < bitmap.Width && y < bitmap.Height)
                            {
                                bitmap.SetPixel(x, y, System.Drawing.Color.White);
                            }
                        }
                        else
                        {
                            foreach (var pt in prevPoint.LineTo(new PointF(x, y)))
                            {
                                var newX = pt.X;
                                var newY = pt.Y;

                                if (newX >= 0 && newY >= 0 && newX < bitmap.Width && newY < bitmap.Height)
                                {
                                    bitmap.SetPixel((int)newX, (int)newY, System.Drawing.Color.White);
                                }
                            }
                        }

                        prevPoint = new PointF(x, y);
                    }
                }

                // The bitmap is converted to bytes through the platform converter and returned as
                // a new MemoryStream.
                var result = DependencyService.Get<IBitmap2dConverter>().ConvertByteArray(bitmap);
                var stream = new MemoryStream(result);
                return stream;
            });

            return data;
        }

        public void UpdateEventLocation()
        {
            // Gives every event row with a null or empty LatLng the group's latest location,
            // updates the matching list entries, and then clears the flag. If there is no latest
            // location yet, the flag stays set and the method tries again on the next fix.
            if (HasEventWithoutLocation)
            {
                var loc = PositionCache.GetGroupLatestLocation();
                if (loc == null)
                {
                    // Exit of no latest location available
                    return;
                }

                // Updating db
                var db = DbUtil.GetDb();
                var evts = db.Table<EventModel>().Where(x => x.LatLng == null || x.LatLng == "");
                if (evts.Any())
                {
                    foreach (var evt in evts)
                    {
                        // The same latest location is written to every such event, whenever that
                        // event was created.
                        evt.LatLng = loc.ToString();

                        // UI Update
                        var eventData = Events.FirstOrDefault(x => x.EventId == evt.Id);
                        if (eventData != null)
                        {
                            eventData.Location = loc.ToString();
                        }

                        db.Update(evt);
                    }

                    db.SaveTransactionPoint();
                    db.Commit();
                }

                HasEventWithoutLocation = false;
            }
        }

        public EventModel AddEvent(string resourceId, GeoLocation location, string value)
        {
            var db = DbUtil.GetDb();
            // Saves the event with the current time, and with a null location when none is given.
            // It then announces the new event, so OnEventChangedHandler adds it to the top of the
            // list.
            var evt = new EventModel
            {
                ResourceId = resourceId,
                CreatedTime = DateTime.Now,
                IsMedia = false,
                LatLng = location != null ? location.ToString() : null,
                Value = value
            };

            db.Insert(evt);
            db.SaveTransactionPoint();
            db.Commit();

            MessagingCenter.Send<EventChangedMessage>(new EventChangedMessage
            {
                CreatedEvent = evt,
            }, "EventChanged");

            // The saved model is returned, so StartLogger can keep it as pending and later write
            // its location into the same row.
            return evt;
        }

        public void AddImageEvent(string path, GeoLocation location)
        {
            var db = DbUtil.GetDb();
            // Saves a photo event with Constants.ImageEventId and the given file path. The
            // "EventChanged" message then lists it as "Photo" with a thumbnail.
            var evt = new EventModel
            {
                ResourceId = Constants.ImageEventId,
                CreatedTime = DateTime.Now,
                IsMedia = true,
                LatLng = location != null ? location.ToString() : null,
                Value = string.Empty,
                MediaPath = path
            };

            db.Insert(evt);
            db.SaveTransactionPoint();
            db.Commit();

            MessagingCenter.Send<EventChangedMessage>(new EventChangedMessage
            {
                CreatedEvent = evt,
            }, "EventChanged");
        }

        public void GetPicture(bool camera, Action<MediaFile> callback)
        {

            // The camera branch uses the rear camera and saves the capture. Both branches give the
            // file a name with a fresh Guid, so each file name is unique.
            var mediaPicker = DependencyService.Get<IMediaPickerProxy>().GetPlatformMediaPicker();
            if (camera)
            {
                var storageOptions = new CameraMediaStorageOptions
                {
                    DefaultCamera = CameraDevice.Rear,
                    SaveMediaOnCapture = true,
                    Name = "Dalleno - " + Guid.NewGuid().ToString(),
                    Directory = "Dalleno",
                };

                // The callback runs on the caller's synchronization context. The try block covers
                // only starting the request, not the continuation that reads t.Result.
                try
                {
                    mediaPicker.TakePhotoAsync(storageOptions).ContinueWith(t =>
                    {
                        MediaFile file = t.Result;
                        if (callback != null)
                        {
                            callback(file);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error caught selecting a photo.", ex);
                }
            }
            else
            {
                var storageOptions = new CameraMediaStorageOptions
                {
                    Name = "Dalleno - " + Guid.NewGuid().ToString(),
                    Directory = "Dalleno",
                };

                try
                {
                    mediaPicker.SelectPhotoAsync(storageOptions).ContinueWith(t =>
                    {
                        MediaFile file = t.Result;
                        if (callback != null)
                        {
                            callback(file);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error caught selecting a photo.", ex);
                }
            }
        }

        public void OnEngineClicked(object sender, EventArgs args)
        {
            // Each tap toggles the engine. Both StartEngine and StopEngine record an event when
            // the matching event type is known.
            if (!EngineState.IsEngineOn)
            {
                StartEngine();
            }
            else
            {
                StopEngine();
            }
        }

        public void OnLoggerClicked(object sender, EventArgs args)
        {
            // Each tap toggles the logger through StartLogger or StopLogger, which also handle the
            // segment prompts and the button states.
            if (!LoggerState.IsLoggerOn)
            {
                StartLogger();
            }
            else
            {
                StopLogger();
            }
        }

        public void OnSummaryClicked(object sender, EventArgs args)
        {
            // Graph and mini-map visibility are flipped together, and the hint text follows the
            // new state of GraphView.
            GraphView.IsVisible = !GraphView.IsVisible;
            MiniMapView.IsVisible = !MiniMapView.IsVisible;

            if (GraphView.IsVisible)
            { TouchExpandText.Text = "Touch here to hide details"; }
            else
            { TouchExpandText.Text = "Touch here to show details"; }

        }

        /// <summary>
        /// Events recorded without a location by StartLogger. PositionUpdated writes the first
        /// record fix into each of them, then clears the reference so this happens only once.
        /// </summary>
        private EventModel _pendingStartLogEvt { set; get; }
        private EventModel _pendingStartSegmentEvt { set; get; }

        public void PositionUpdated(GeoLocation location)
        {
            // Fixes are ignored until the first OnAppearing completes and whenever the logger is
            // off.
            if (!InitCompleted || !LoggerState.IsLoggerOn)
            {
                return;
            }

            // Handle Record of pending
            if (location.IsRecord)
            {
                // Only fixes flagged IsRecord settle the pending log-on and segment-start events.
                // The "EventChanged" message with UpdatedEvent refreshes their list entries.
                if (_pendingStartLogEvt != null)
                {
                    var db = DbUtil.GetDb();
                    _pendingStartLogEvt.LatLng = location.ToString();
                    db.Update(_pendingStartLogEvt);
                    db.SaveTransactionPoint();
                    db.Commit();

                    MessagingCenter.Send<EventChangedMessage>(new EventChangedMessage
                    {
                        UpdatedEvent = _pendingStartLogEvt,
                    }, "EventChanged");

                    _pendingStartLogEvt = null;
                }

                if (_pendingStartSegmentEvt != null)
                {
                    var db = DbUtil.GetDb();
                    _pendingStartSegmentEvt.LatLng = location.ToString();
                    db.Update(_pendingStartSegmentEvt);
                    db.SaveTransactionPoint();
                    db.Commit();

                    MessagingCenter.Send<EventChangedMessage>(new EventChangedMessage
                    {
                        UpdatedEvent = _pendingStartSegmentEvt,
                    }, "EventChanged");

                    _pendingStartSegmentEvt = null;
                }
            }

            // The fix is added to the cache on the calling thread. The status, charts, map and
            // event locations are then updated on the main thread, in that order.
            PositionCache.Add(location);

            Device.BeginInvokeOnMainThread(() =>
            {
                var pendingUpload = PositionCache.GetRecordCount() - TotalUploaded;
                pendingUpload = pendingUpload < 0 ? 0 : pendingUpload;
                LocationStatus = $"{PositionCache.GetRecordCount()} positions logged, {pendingUpload} pending upload.";
                UpdateStats();
                UpdateMap(location);
                UpdateEventLocation();
            });
        }

        public void OnEventTapped(object sender, ItemTappedEventArgs args)
        {
            // Will not allow to edit Start/Stop Logging Event
            var context = args.Item as EventData;
            // Log-on and log-off, segment start and stop, and engine start and stop events are
            // fixed markers and cannot be changed. Photos can only be deleted, while other events
            // can be edited or deleted.
            if (context == null) return;

            var nonEditableEvtIds = new string[] {
                Constants.StartLogEventId,
                Constants.StopLogEventId,
                Constants.EngineStartEventId,
                Constants.EngineStopEventId,
                Constants.LogOffEventId,
                Constants.LogOnEventId,
            };

            if (nonEditableEvtIds.Contains(context.ResourceId))
            {
                return;
            }

            Task<string> task;
            if (context.IsMedia)
            {
                task = DisplayActionSheet("Modify Event", "Cancel", null, "Delete Event");
            }
            else
            {
                task = DisplayActionSheet("Modify Event", "Cancel", null, "Edit Event", "Delete Event");
            }

            task.ContinueWith(t => {
                // The edit view is opened with the current stored value and the latest location
                // from the past 10 minutes. Its callback saves the new value and clears PostedTime
                // and UploadedTime, so the upload job's update path sends the edit to the server.
                if (t.Result == "Edit Event")
                {
                    MessagingCenter.Send<ChangeViewMessage>(new ChangeViewMessage
                    {
                        View = NameView.EditEvent,
                        ViewData = new NewEventData
                        {
                            IsEdit = true,
                            SelectedEventId = context.ResourceId,
                            SelectedEventValue = DbUtil.GetDb().Table<EventModel>().FirstOrDefault(x => x.Id == context.EventId)?.Value,
                            Location = PositionCache.GetGroupLocation(DateTime.Now.AddMinutes(-10)).LastOrDefault(),
                            ValueCallback = (evtId, value) => {
                                context.EventDetails = value;
                                var db = DbUtil.GetDb();
                                var eventModel = db.Table<EventModel>().FirstOrDefault(x => x.Id == context.EventId);
                                if (eventModel != null)
                                {
                                    eventModel.Value = value;
                                    eventModel.PostedTime = null;
                                    db.Update(eventModel);
                                    db.SaveTransactionPoint();
                                    db.Commit();

                                    var evt = Events.FirstOrDefault(x => x.EventId == eventModel.Id);
                                    if (evt != null)
                                    {
                                        evt.UploadedTime = null;
                                        evt.IsUploading = false;
                                    }
                                }
                            }
                        }
                    }, "ChangeView");
                }
                else if (t.Result == "Delete Event")
                {
                    // Deletion is soft: DeletedTime is set in UTC and the entry leaves the list at
                    // once. The upload job then deletes it on the server and removes the row
                    // afterwards.
                    var confirm = DisplayAlert("Confirm Deletion?",
                                             "Are you sure you want to delete selected event?",
                                             "Yes", "No");

                    confirm.ContinueWith(answer =>
                    {
                        if (answer.Result)
                        {
                            var db = DbUtil.GetDb();
                            var eventModel = db.Table<EventModel>().FirstOrDefault(x => x.Id == context.EventId);
                            if (eventModel != null)
                            {
                                eventModel.DeletedTime = DateTime.UtcNow;
                                db.Update(eventModel);
                                db.SaveTransactionPoint();
                                db.Commit();

                                var evt = Events.FirstOrDefault(x => x.EventId == eventModel.Id);
                                if (evt != null)
                                {
                                    Events.Remove(evt);
                                }
                            }
                            
                        }
                    });
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void OnAddEventClicked(object sender, EventArgs args)
        {
            // Adding an event is only allowed while logging. The create view gets the last group
            // location from the past 10 minutes, or null when there is none.
            if (!LoggerState.IsLoggerOn)
            {
                return;
            }

            MessagingCenter.Send<ChangeViewMessage>(new ChangeViewMessage {
                View = NameView.CreateEvent,
                ViewData = new NewEventData
                {
                    Location = PositionCache.GetGroupLocation(DateTime.Now.AddMinutes(-10)).LastOrDefault()
                }
            }, "ChangeView");
        }

        public void OnCameraClicked(object sender, EventArgs args)
        {
            if (!LoggerState.IsLoggerOn)
            {
                return;
            }

            // Any choice other than cancel opens the camera for "Take Photo" and the gallery
            // otherwise. The picked file is resized with Settings.PhotoQuality, and the resized
            // path is what gets stored.
            var task = DisplayActionSheet("Upload Photo", "Cancel", null, "Take Photo", "Choose From Gallery");

            task.ContinueWith(t => {

                Device.BeginInvokeOnMainThread(() => {
                    Console.WriteLine(t.IsCanceled);
                    if (t.Result != null && t.Result != "Cancel")
                    {
                        var isFromCamera = t.Result == "Take Photo";

                        GetPicture(isFromCamera, (file) =>
                        {
                            // The photo event takes the latest group location from the past 10
                            // minutes. When that is null, UpdateEventLocation fills it in on a
                            // later fix.
                            var path = DependencyService.Get<IBitmap2dConverter>().ResizeImage(file.Path, Settings.PhotoQuality);
                            AddImageEvent(path, PositionCache.GetGroupLocation(DateTime.Now.AddMinutes(-10)).LastOrDefault());
                        }
                        );
                    }
                });

            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void OnWeatherClicked(object sender, EventArgs args)
        {
            if (!LoggerState.IsLoggerOn)
            {
                return;
            }

            MessagingCenter.Send<ChangeViewMessage>(new ChangeViewMessage {
                View = NameView.Weather
            }, "ChangeView");
        }

        public void OnSettingsChanged(object sender, EventArgs args)
        {
            // Device.OnPlatform takes the first action on the first platform and the second on
            // Android. The first updates the axes in place only when both bounds are set;
            // otherwise it builds both charts again with InitChart, which replaces the frame
            // contents.
            Device.OnPlatform(() =>
            {
                if (Settings.GraphYMin != null && Settings.GraphYMax != null)
                {
                    if (OverallChart.SecondaryAxis is NumericalAxis)
                    {
                        var axis = (NumericalAxis)OverallChart.SecondaryAxis;
                        axis.Minimum = Settings.GraphYMin;
                        axis.Maximum = Settings.GraphYMax;
                    }

                    if (RecentChart.SecondaryAxis is NumericalAxis)
                    {
                        var axis = (NumericalAxis)RecentChart.SecondaryAxis;
                        axis.Minimum = Settings.GraphYMin;
                        axis.Maximum = Settings.GraphYMax;
                    }
                }
                else
                {

                    OverallChart = InitChart(OverallFrame,
                                             Tuple.Create("MinData", "#888888"),
                                             Tuple.Create("AverageData", "#FF0000"),
                                             Tuple.Create("MaxData", "#888888"));

                    RecentChart = InitChart(RecentFrame,
                                            Tuple.Create("RecentData", "#FF0000"));
                }

            }, () =>  // Android Platform
            {
                // On Android both bounds are always assigned as they stand, including unset
                // values.
                if (OverallChart.SecondaryAxis is NumericalAxis)
                {
                    var axis = (NumericalAxis)OverallChart.SecondaryAxis;
                    axis.Minimum = Settings.GraphYMin;
                    axis.Maximum = Settings.GraphYMax;
                }

                if (RecentChart.SecondaryAxis is NumericalAxis)
                {
                    var axis = (NumericalAxis)RecentChart.SecondaryAxis;
                    axis.Minimum = Settings.GraphYMin;
                    axis.Maximum = Settings.GraphYMax;
                }

            });
        }

        public void OnMapClicked(object sender, EventArgs args)
        {
           Device.BeginInvokeOnMainThread(() =>
           { 
               MessagingCenter.Send<ChangeViewMessage>(new ChangeViewMessage { View = NameView.Map }, "ChangeView");
           });
        }

        public void ChangeMinMax(object sender, EventArgs args)
        {
            // Shows a prompt filled with the current minimum or maximum, or blank when it is
            // unset. The callback receives the entered text only when the user presses Update.
            Action<bool, Action<string>> showMinMaxInput = (isMin, callback) =>
            {
                var message = "Minumum range on Y-Axis (Leave blank for Auto)";
                var val = Settings.GraphYMin;
                if (!isMin)
                {
                    message = "Maximum range on Y-Axis (Leave blank for Auto)";
                    val = Settings.GraphYMax;
                }

                var txt = val == null ? "" : val.ToString();

                // Show Input
                var cfg = new PromptConfig
                {
                    Message = message,
                    Title = "Update Graph Settings",
                    CancelText = "Cancel",
                    InputType = InputType.Default,
                    IsCancellable = true,
                    OkText = "Update",
                    Text = txt,
                    Placeholder = "Auto"
                };
                var prompt = UserDialogs.Instance.PromptAsync(cfg);

                // The prompt continuation can run off the main thread, so each save callback moves
                // Settings.Reload onto it.
                prompt.ContinueWith(t =>
                {
                    var result = t.Result;
                    if (result.Ok)
                    {
                        callback(result.Text);
                    }
                });
            };

            var config = new ActionSheetConfig();
            config.SetTitle("Change Y-Axis Range");
            // The entered text is saved as a string to the first SystemModel row, with blank
            // meaning automatic. Settings are then reloaded on the main thread.
            config.Add("Change Min", () => showMinMaxInput(true, (res) => {

                // Update sql
                var db = DbUtil.GetDb();
                var systemModel = db.Table<SystemModel>().FirstOrDefault();
                systemModel.MinYAxis = res;
                db.Update(systemModel);
                db.SaveTransactionPoint();
                db.Commit();

                Device.BeginInvokeOnMainThread(() => {
                    Settings.Reload();
                });
            }));

            config.Add("Change Max", () => showMinMaxInput(false, (res) => {

                // Update sql
                var db = DbUtil.GetDb();
                var systemModel = db.Table<SystemModel>().FirstOrDefault();
                systemModel.MaxYAxis = res;
                db.Update(systemModel);
                db.SaveTransactionPoint();
                db.Commit();

                Device.BeginInvokeOnMainThread(() => {
                    Settings.Reload();
                });
            }));
            config.SetCancel("Cancel", null);

            UserDialogs.Instance.ActionSheet(config);
        }

        public void OnEventChangedHandler(EventChangedMessage message)
        {
            // Log Event
            if (message.CreatedEvent != null)
            {
                // New events go to the top of the list, which keeps the newest-first order.
                // Non-media events with an unknown type or an empty short name are not listed.
                var evt = message.CreatedEvent;
                if (!evt.IsMedia)
                {
                    var evtType = EventResources.FirstOrDefault(x => x.ResourceId == evt.ResourceId);
                    if (evtType != null && evtType.ShortName.Length > 0 )
                    {
                        Events.Insert(0, new EventData
                        {
                            EventId = evt.Id,
                            EventName = evtType.ShortName,
                            EventDate = evt.CreatedTime.ToString("dd MMM"),
                            EventTime = evt.CreatedTime.ToString("HH:mm"),
                            EventDateTime = evt.CreatedTime,
                            EventDetails = evt.Value,
                            Letter = evtType.ShortName[0].ToString(),
                            EventUnit = evtType.UnitSymbol,
                            Location = evt.LatLng,
                            UploadedTime = evt.PostedTime,
                            ResourceId = evt.ResourceId,
                            ServerEventId = evt.ServerEventId
                        });

                        // The OR keeps the flag true once any listed event lacks a location, until
                        // UpdateEventLocation clears it.
                        HasEventWithoutLocation |= string.IsNullOrEmpty(evt.LatLng); 
                    }
                }
                else
                {
                    Events.Insert(0, new EventData
                    {
                        EventId = evt.Id,
                        EventName = "Photo",
                        EventDate = evt.CreatedTime.ToString("dd MMM"),
                        EventTime = evt.CreatedTime.ToString("HH:mm"),
                        EventDateTime = evt.CreatedTime,
                        EventDetails = evt.Value,
                        Letter = "P",
                        Location = evt.LatLng,
                        UploadedTime = evt.PostedTime,
                        ResourceId = evt.ResourceId,
                        Image = DependencyService.Get<IBitmap2dConverter>().GetScaledImage(evt.MediaPath, 50),
                        ImagePath = evt.MediaPath
                    });

                    HasEventWithoutLocation |= string.IsNullOrEmpty(evt.LatLng); 
                }
            }

            // Update Event
            if (message.UpdatedEvent != null) {

                // Updates reach only non-media events with a known type. Name, details, letter,
                // location and upload time are refreshed on the existing list entry.
                var evt = message.UpdatedEvent;
                if (!evt.IsMedia)
                {
                    var evtType = EventResources.FirstOrDefault(x => x.ResourceId == evt.ResourceId);
                    if (evtType != null && evtType.ShortName.Length > 0)
                    {
                        var evtToChanged = Events.FirstOrDefault(x => x.EventId == message.UpdatedEvent.Id);
                        if(evtToChanged != null)
                        {
                            evtToChanged.EventName = evtType.ShortName;
                            evtToChanged.EventDetails = evt.Value;
                            evtToChanged.Letter = evtType.ShortName[0].ToString();
                            evtToChanged.Location = evt.LatLng;
                            evtToChanged.UploadedTime = evt.PostedTime;

                            HasEventWithoutLocation |= string.IsNullOrEmpty(evt.LatLng);
                        }
                    }
                }
            }

            // Delete
            if (message.DeletedEvent != null)
            {
                // Removes the entry for a deleted event by matching its Id, if the entry is still
                // listed.
                var eventM = Events.FirstOrDefault(x => x.EventId == message.DeletedEvent.Id);
                if (eventM != null)
                {
                    Events.Remove(eventM);
                }
            }


            // Recomputed after every message, so adding the first event or removing the last one
            // switches between the empty-state view and the list.
            NoEvent = Events.Count == 0;
            EventList = !NoEvent;
        }
    }
}
