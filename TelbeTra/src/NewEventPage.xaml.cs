/*
 * Lets the user log a new event, or change the value of an existing one, by picking an event type
 * and entering a value. The constructor fills the type picker from the database. SetData can then
 * preselect a type and lock the picker. Both paths call UpdateCustomInput, which builds an input
 * view whose handlers keep SelectedEventValue current. OnAddEvent stores a new row unless IsEdit
 * is set, passes the type and value to ValueCallback, and asks for the page to be popped.
 */
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using Xamarin.Forms;
using System.IO.IsolatedStorage;
using TelbeTra.Model;
using TelbeTra.WebService;

namespace TelbeTra
{
	public partial class NewEventPage : ContentPage, IViewData
	{
		public EventTypeModel[] EventTypes { get; set; }
		public EventTypeModel SelectedEvent { get; set; }
		public string SelectedEventValue { get; set; }
		public DateTime LogTime { get; set; }
		public GeoLocation LogLocation { get; set; }
		public Action<string, string> ValueCallback { get; set; }
		public bool IsEdit { get; set; }

		public NewEventPage ()
		{
			InitializeComponent ();

			InitEvents ();
			Title = "New Event";
			// Longitude and latitude show "-" until SetData supplies a location.
			EventTime.Text = DateTime.Now.ToString ("hh:mm tt");
			EventLongitude.Text ="-";
			EventLatitude.Text ="-";

			// Add stays disabled until a type is chosen in the picker or preselected by SetData.
			AddEventButton.IsEnabled = false;
		}

		public void InitEvents()
		{
			var db = DbUtil.GetDb ();
			var events = db.Table<EventTypeModel>().ToArray<EventTypeModel>();
			EventPicker.Title = "Choose Event Type";

			var systemEvents = new string[] {
				Constants.LogOnEventId,
				Constants.LogOffEventId,
				Constants.StartLogEventId,
				Constants.StopLogEventId,
				Constants.EngineStartEventId,
				Constants.EngineStopEventId
			};

			// The sort key is (SortOrder + 1), multiplied by the total event count only for the
			// Other type, so Other sorts near the end. For example, with 10 events and SortOrder
			// 2, a normal type gets key 3 and Other gets key 30.
			var orderedEvents = events.Where (x => x.Folder != Constants.EnvironmentEventId)
				.Where (x => !systemEvents.Contains (x.ResourceId)).OrderBy (x => (x.SortOrder + 1) * (x.ResourceId == Constants.OtherEventId ? events.Length: 1));
			foreach (EventTypeModel evt in orderedEvents)
			{
				EventPicker.Items.Add (evt.ShortName);
			}

			// EventTypes keeps every row, including the filtered ones. OnPickerChanged finds the
			// type by ShortName here, and the first row with that name wins.
			EventTypes = events;
		}

		public void UpdateCustomInput(EventTypeModel evtType, string selectedEventVal)
		{
			// A null type leaves the current selection and input view unchanged. An unknown
			// DataType clears the input area.
			if (evtType != null) {
				SelectedEvent = evtType;
				SelectedEventValue = selectedEventVal;
				switch (evtType.DataType) {
				case "Text":
					EventValue.Content =  CreateTextView (false, evtType.UnitSymbol, selectedEventVal);
					break;
				case "Number":
					EventValue.Content =  CreateTextView (true, evtType.UnitSymbol, selectedEventVal);
					break;
				case "Choice":
					EventValue.Content =  CreateChoiceView (evtType.ShortName, evtType.Choices, selectedEventVal);
					break;
				default:
					EventValue.Content = null;
					break;
				}
			}
		}

		public void OnPickerChanged(object sender, EventArgs args)
		{
			if (EventPicker.SelectedIndex >= 0) {
				AddEventButton.IsEnabled = true;

				var evtName = EventPicker.Items [EventPicker.SelectedIndex];
				var evtType = EventTypes.FirstOrDefault (x => x.ShortName == evtName);
				// An empty value means a Choice type starts on its first option, and Text or
				// Number types start blank.
				UpdateCustomInput (evtType, string.Empty);
			}
		}

		public View CreateTextView(bool numberOnly, string unit, string selectedEventValue)
		{
			Entry valueView = new Entry ();
			valueView.Text = selectedEventValue;
			valueView.Placeholder = "Describe the event";
			if (numberOnly) {
				valueView.Keyboard = Keyboard.Numeric;
			}
			// The handler writes every edit straight into SelectedEventValue, which OnAddEvent
			// reads.
			valueView.TextChanged += (x,e) => {
				var entry = x as Entry;
				SelectedEventValue = entry.Text;
			};

			var unitLabel = new Label ();
			unitLabel.Text = unit;

			var layout = new Grid();
			layout.ColumnDefinitions.Add(new ColumnDefinition(){Width=new GridLength(1, GridUnitType.Star)});
			layout.ColumnDefinitions.Add(new ColumnDefinition(){Width=GridLength.Auto});

			// The entry takes the star column and stretches, and the unit label fits its text in
			// the auto column.
			Grid.SetColumn (valueView, 0);
			Grid.SetColumn (unitLabel, 1);
			if (!string.IsNullOrEmpty (unit)) {
				unitLabel.Text = unit;
				unitLabel.FontSize = 20d;
			} else {
				unitLabel.IsVisible = false;
			}

			layout.Children.Add (unitLabel);
			layout.Children.Add (valueView);


			return layout;
		}

		public View CreateChoiceView(string title, string choiceStr, string selectedEventValue)
		{
			Picker view = new Picker ();
			view.Title = title;

			// Choices are split on commas without trimming, so any spaces stay in the item text.
			var choices = choiceStr.Split (',');
			foreach (var choice in choices) {
				view.Items.Add (choice);
			}

			// A preset value that is not in the list leaves the picker unselected, and
			// SelectedEventValue keeps the value set by UpdateCustomInput.
			if (!string.IsNullOrEmpty (selectedEventValue)) {
				var selectedIdx = view.Items.IndexOf (selectedEventValue);
				if (selectedIdx >= 0) {
					view.SelectedIndex = selectedIdx;
				}
			} else {
				// The index is set before the SelectedIndexChanged handler is attached, so the
				// first choice must be copied into SelectedEventValue by hand.
				view.SelectedIndex = 0;
				if (choices.Length > 0) {
					SelectedEventValue = choices [0];
				}
			}

			view.SelectedIndexChanged += (x,e) => {
				var picker = x as Picker;
				SelectedEventValue = picker.Items[picker.SelectedIndex];
			};

			return view;
		}

		public void OnAddEvent(object sender, EventArgs args)
		{
			if (SelectedEvent == null) {
				return;
			}

			// A Number event with no entered value is stored as "0".
			if (SelectedEvent.DataType == "Number" && string.IsNullOrEmpty (SelectedEventValue)) {
				SelectedEventValue = "0";
			}

			// In edit mode nothing is written to the database, and the new value goes back only
			// through ValueCallback.
			if (!IsEdit) {
				var db = DbUtil.GetDb ();
				EventModel evt = new EventModel (){
					ResourceId = SelectedEvent.ResourceId,
					CreatedTime = DateTime.Now,
					IsMedia = false,
					LatLng = LogLocation != null ? LogLocation.ToString(): null,
					Value = SelectedEventValue
				};

				db.Insert (evt);
				db.SaveTransactionPoint ();
				db.Commit ();

				MessagingCenter.Send (new EventChangedMessage () {
					CreatedEvent = evt
				}, "EventChanged");
			}


			if (ValueCallback != null) {
				ValueCallback (SelectedEvent.ResourceId, SelectedEventValue);
			}

			// PopView is sent after both adding and editing.
			MessagingCenter.Send (new Message (), "PopView");
		}

		public void OnCancel(object sender, EventArgs args)
		{
			MessagingCenter.Send (new Message (), "PopView");
		}

		/// <summary>
		/// Expects a NewEventData. ValueCallback, IsEdit, the locked picker and the Modify label
		/// are applied only when SelectedEventId matches a stored event type.
		/// </summary>
		public void SetData (object data)
		{
			NewEventData newEventData = data as NewEventData;
			LogTime = DateTime.Now;
			LogLocation = newEventData.Location;

			if (LogLocation != null) {
				EventLongitude.Text = LogLocation.Longitude.ToString ();
				EventLatitude.Text = LogLocation.Latitude.ToString ();
			}

			if (!string.IsNullOrEmpty (newEventData.SelectedEventId)) {
				var db = DbUtil.GetDb ();

				var selectedEventId = newEventData.SelectedEventId;
				var evtType = db.Table<EventTypeModel>().FirstOrDefault(x => x.ResourceId == selectedEventId);

				if (evtType != null) {
					EventPicker.IsEnabled = false;
					AddEventButton.IsEnabled = true;
					EventPicker.Title = evtType.ShortName;

					UpdateCustomInput (evtType, newEventData.SelectedEventValue);

					ValueCallback = newEventData.ValueCallback;
					IsEdit = newEventData.IsEdit;

					if (newEventData.IsEdit) {
						AddEventButton.Text = "Modify Event";
					}
				}
			}
		}
	}
}
