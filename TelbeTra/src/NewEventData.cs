using System;

namespace TelbeTra
{
	/// <summary>
	/// What NewEventPage is opened with: a preset event type and value lock the picker.
	/// </summary>
	public class NewEventData
	{
		public GeoLocation Location { get; set; }
		public string SelectedEventId { get; set; }
		public string SelectedEventValue { get; set; }
		public Action<string, string> ValueCallback { get; set; }
		public bool IsEdit { get; set; }
	}
}
