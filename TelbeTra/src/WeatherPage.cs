/*
 * Lists the environmental event types in SortOrder, each with its newest undeleted value and unit,
 * read once when the page is built. Tapping a row requests the event-creation view with the type
 * and last value preset and a recent location. Its callback then refreshes the row.
 */
using System;
using System.Linq;
using TelbeTra.Model;
using Xamarin.Forms;

namespace TelbeTra
{
	/// <summary>
	/// The environmental event types, each with the value last logged for it; a tap logs a new value
	/// through NewEventPage with the type locked.
	/// </summary>
	public class WeatherPage : ContentPage
	{
		public WeatherPage()
		{
			Title = "Weather";
			var db = DbUtil.GetDb();
			var section = new TableSection("Environmental");
			var types = db.Table<EventTypeModel>().Where(x => x.Folder == Constants.EnvironmentEventId).OrderBy(x => x.SortOrder).ToArray();

			foreach (var type in types)
			{
				// resourceId and lastValue are locals for each row, captured by that row's tap
				// handler. The callback updates lastValue, so the next tap presets the newest
				// value.
				var resourceId = type.ResourceId;
				var lastValue = db.Table<EventModel>().Where(x => x.ResourceId == resourceId && x.DeletedTime == null)
								  .OrderByDescending(x => x.CreatedTime).FirstOrDefault()?.Value;
				// A type that was never logged shows "-".
				var cell = new TextCell { Text = type.ShortName, Detail = lastValue != null ? lastValue + type.UnitSymbol : "-" };

				// Location is the current group's newest fix from the last ten minutes, or null if
				// there is none. For example, a fix taken 15 minutes ago is ignored.
				cell.Tapped += (sender, args) => MessagingCenter.Send(new ChangeViewMessage
				{
					View = NameView.CreateEvent,
					ViewData = new NewEventData
					{
						SelectedEventId = resourceId,
						SelectedEventValue = lastValue,
						Location = PositionCache.GetGroupLocation(DateTime.Now.AddMinutes(-10)).LastOrDefault(),
						ValueCallback = (evtId, value) =>
						{
							lastValue = value;
							cell.Detail = value + type.UnitSymbol;
						}
					}
				}, "ChangeView");

				section.Add(cell);
			}

			Content = new TableView { Intent = TableIntent.Data, Root = new TableRoot { section } };
		}
	}
}
