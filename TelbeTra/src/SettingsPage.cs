/*
 * Builds the settings screen from the System row. Each setting becomes a SettingsItem with a shown
 * Value and a Save function, and the items are grouped into table sections of bound cells. A tap
 * offers either an action sheet of choices or a prompt. The answer goes to Save against a freshly
 * read System row, which is written back, committed and followed by Settings.Reload. Number,
 * Choice and Axis differ only in how they show, parse and store values.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TelbeTra.Model;
using Xamarin.Forms;

namespace TelbeTra
{
	/// <summary>
	/// The settings the app reads, grouped; a tap asks for a new value, stores it in the System row
	/// and reloads Settings.
	/// </summary>
	public class SettingsPage : ContentPage
	{
		public SettingsPage()
		{
			Title = "Settings";
			// This copy is read only for the values shown. Store reads the row again when saving,
			// so each edit starts from what is stored.
			var system = DbUtil.GetDb().Table<SystemModel>().FirstOrDefault();

			var groups = new[]
			{
				Group("Logging",
					Number(system, "Position Accuracy", "A position this close to the course is not logged", "m", s => s.PositionAccuracy, (s, v) => s.PositionAccuracy = v),
					Number(system, "Logging Interval", "A position is logged at least this often", "min", s => s.LoggingInterval, (s, v) => s.LoggingInterval = v),
					Number(system, "Maximum Speed", "Positions needing a higher speed are dropped", "kts", s => s.MaxSpeedKts, (s, v) => s.MaxSpeedKts = v)),
				Group("Upload",
					Number(system, "Upload Frequency", "Events and positions are uploaded this often", "s", s => s.UploadFrequency, (s, v) => s.UploadFrequency = v),
					Choice(system, "Photo Quality", "Size of the photos logged", Enum.GetNames(typeof(PhotoQuality)), s => s.PhotoQuality, (s, v) => s.PhotoQuality = v),
					Number(system, "Data Purging", "Uploaded positions are deleted after", "days", s => s.DataPurging, (s, v) => s.DataPurging = v)),
				Group("Logbook Segment",
					Choice(system, "Start Segment", "When the logger is started", Enum.GetNames(typeof(StartSegmentAction)), s => s.StartSegment, (s, v) => s.StartSegment = v),
					Choice(system, "Close Segment", "When the logger is stopped", Enum.GetNames(typeof(StopSegmentAction)), s => s.CloseSegment, (s, v) => s.CloseSegment = v)),
				Group("Graph",
					Axis("Y-Axis Minimum", system.MinYAxis, (s, v) => s.MinYAxis = v),
					Axis("Y-Axis Maximum", system.MaxYAxis, (s, v) => s.MaxYAxis = v))
			};

			var root = new TableRoot();
			foreach (var group in groups)
			{
				var section = new TableSection(group.Name);
				foreach (var item in group.SettingsItems)
				{
					section.Add(CreateCell(item));
				}
				root.Add(section);
			}

			// HasUnevenRows lets each three-line cell take the height of its content.
			Content = new TableView { Intent = TableIntent.Settings, HasUnevenRows = true, Root = root };
		}

		protected override void OnAppearing()
		{
			// Announces Settings as the current menu entry over MessagingCenter.
			MessagingCenter.Send<MenuChangeMessage>(new MenuChangeMessage() { Menu = MenuType.Settings }, "MenuChange");

			base.OnAppearing();
		}

		private Cell CreateCell(SettingsItem item)
		{
			var name = new Label { FontAttributes = FontAttributes.Bold };
			// The bindings use SettingsItem property names on the cell's BindingContext, so
			// renaming those properties breaks them silently.
			name.SetBinding(Label.TextProperty, "Name");
			var description = new Label { FontSize = 12 };
			description.SetBinding(Label.TextProperty, "Description");
			var value = new Label();
			value.SetBinding(Label.TextProperty, "Value");
			var unit = new Label();
			unit.SetBinding(Label.TextProperty, "Unit");

			var cell = new ViewCell
			{
				View = new StackLayout
				{
					Padding = new Thickness(15, 5),
					Children = { name, description, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { value, unit } } }
				},
				BindingContext = item
			};
			// The handler captures this cell's own item, so a tap always stores into the setting
			// it shows.
			cell.Tapped += (sender, args) => OnItemTapped(item);
			return cell;
		}

		/// <summary>
		/// Choices are offered in an action sheet, other values asked for in a prompt.
		/// </summary>
		private void OnItemTapped(SettingsItem item)
		{
			if (item.Choices != null)
			{
				var config = new ActionSheetConfig().SetTitle(item.Question);
				foreach (var choice in item.Choices)
				{
					// foreach gives each pass a fresh choice variable, so every closure stores the
					// text of its own entry.
					config.Add(choice, () => Store(item, choice));
				}
				UserDialogs.Instance.ActionSheet(config.SetCancel("Cancel", null));
			}
			else
			{
				// The prompt shows an empty box instead of the word Auto, so an axis value can be
				// cleared by saving it blank. The continuation runs on the context captured here,
				// which is the main thread.
				UserDialogs.Instance.PromptAsync(new PromptConfig
				{
					Title = item.Name,
					Message = item.Question,
					InputType = item.InputType,
					Placeholder = item.Placeholder,
					Text = item.Value == "Auto" ? "" : item.Value,
					OkText = "Save",
					CancelText = "Cancel",
					IsCancellable = true
				}).ContinueWith(t =>
				{
					// Only Save stores; Cancel leaves the stored and shown values as they are.
					if (t.Result.Ok)
					{
						Store(item, t.Result.Text);
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
		}

		/// <summary>
		/// Runs on the main thread, so answers are stored one after the other.
		/// </summary>
		private void Store(SettingsItem item, string answer)
		{
			var db = DbUtil.GetDb();
			var system = db.Table<SystemModel>().FirstOrDefault();
			// Save writes into the fresh row and returns the text to show. For example, Number
			// given "abc" keeps the stored 5 and returns "5".
			item.Value = item.Save(system, answer);
			db.Update(system);
			db.SaveTransactionPoint();
			db.Commit();

			// Reload drops Settings' cached row and raises OnSettingsChanged, so readers pick up
			// the committed value.
			Settings.Reload();
		}

		/// <summary>
		/// A named group that the constructor turns into one table section.
		/// </summary>
		private static UserSettings Group(string name, params SettingsItem[] items)
		{
			return new UserSettings { Name = name, SettingsItems = new ObservableCollection<SettingsItem>(items) };
		}

		/// <summary>
		/// For int columns. The current value is shown and used as the placeholder, and an answer
		/// that is not a whole number leaves the column unchanged.
		/// </summary>
		private static SettingsItem Number(SystemModel system, string name, string description, string unit, Func<SystemModel, int> get, Action<SystemModel, int> set)
		{
			return new SettingsItem
			{
				Name = name,
				Description = description,
				Unit = unit,
				Value = get(system).ToString(),
				Question = name + " (" + unit + ")",
				InputType = InputType.Number,
				Placeholder = get(system).ToString(),
				Save = (s, answer) =>
				{
					int parsed;
					if (int.TryParse(answer, out parsed))
					{
						set(s, parsed);
					}
					// This returns the stored value rather than the answer. For example, "12"
					// shows 12, while "1.5" fails int parsing and shows the unchanged value.
					return get(s).ToString();
				}
			};
		}

		/// <summary>
		/// Stores the answer's index in choices, and Settings casts that number to the enum. The
		/// enum's values must therefore run 0, 1, 2 in name order. A stored number outside 0 to
		/// choices.Length-1 makes choices[get(system)] throw.
		/// </summary>
		private static SettingsItem Choice(SystemModel system, string name, string description, string[] choices, Func<SystemModel, int> get, Action<SystemModel, int> set)
		{
			return new SettingsItem
			{
				Name = name,
				Description = description,
				Value = choices[get(system)],
				Question = name,
				Choices = choices,
				Save = (s, answer) =>
				{
					set(s, Array.IndexOf(choices, answer));
					// The answer always comes from the action sheet's entries, so IndexOf finds
					// it.
					return answer;
				}
			};
		}

		/// <summary>
		/// A blank graph axis value means an automatic range.
		/// </summary>
		private static SettingsItem Axis(string name, string current, Action<SystemModel, string> set)
		{
			// Axis values stay strings in the row, and Settings parses them on reading. A blank
			// answer shows Auto here and becomes null there, as does text that is not a number.
			return new SettingsItem
			{
				Name = name,
				Description = "Leave blank for Auto",
				Value = string.IsNullOrWhiteSpace(current) ? "Auto" : current,
				Question = name + " of the speed graphs",
				InputType = InputType.DecimalNumber,
				Placeholder = "Auto",
				Save = (s, answer) =>
				{
					set(s, answer);
					return string.IsNullOrWhiteSpace(answer) ? "Auto" : answer;
				}
			};
		}
	}
}
