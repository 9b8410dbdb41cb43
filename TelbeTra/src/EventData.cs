/*
 * Holds one event for data binding (letter, image, name, details, date, time, location, upload
 * time) and raises PropertyChanged when a bound value changes. Icon and EventDetails are computed
 * from Location and UploadedTime, so the setters of those two also notify for the computed
 * properties and keep the shown status in step.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;


namespace TelbeTra
{
	public class EventData : INotifyPropertyChanged
	{
		private string _Letter;

		public string Letter
		{
			get { return _Letter;
			}
			set
			{
				if (_Letter == value)
					return;
				_Letter = value;
				OnPropertyChanged("Letter");
			}
		}

		private ImageSource _Image;

		public ImageSource Image
		{
			get { return _Image;
			}
			set
			{
				if (_Image == value)
					return;
				_Image = value;
				OnPropertyChanged("Image");
			}
		}

		private string _EventName;

		public string EventName
		{
			get { return _EventName;
			}
			set
			{
				if (_EventName == value)
					return;
				_EventName = value;
				OnPropertyChanged("EventName");
			}
		}

		public ImageSource Icon
		{
			get
			{

				// Status is checked in order: no location first, then no upload time, then
				// uploaded, so a missing location hides the upload state.
				if (string.IsNullOrEmpty(Location))
				{
					// Waiting for GPS
					return Device.OnPlatform("nogps.png", "nogps.png", "");
				}
				if (!UploadedTime.HasValue)
				{
					// Pending Upload
					return Device.OnPlatform("clock.png", "clock.png", "");
				}
				// Uploaded
				return Device.OnPlatform("publish.png", "publish.png", "");
			}
		}

		private string _EventDetails;

		public string EventDetails
		{
			get
			{
				// Detail text that has been set takes priority over the status text and gets
				// EventUnit appended.
				if (!string.IsNullOrEmpty(_EventDetails))
				{
					return _EventDetails + EventUnit;
				}
				if (!string.IsNullOrEmpty(Location))
				{
					if (UploadedTime.HasValue)
						return "Uploaded";
					else
						return "Pending Upload";
				}
				return "Waiting for GPS";
			}
			set
			{
				if (_EventDetails == value)
					return;
				_EventDetails = value;
				OnPropertyChanged("EventDetails");
			}
		}

		public int EventId
		{
			get;
			set;
		}

		public string ServerEventId
		{
			get;
			set;
		}

		public string ResourceId
		{
			get;
			set;
		}

		private string _EventTime;

		public string EventTime
		{
			get { return _EventTime;
			}
			set
			{
				if (_EventTime == value)
					return;
				_EventTime = value;
				OnPropertyChanged("EventTime");
			}
		}

		private string _EventDate;

		public string EventDate
		{
			get { return _EventDate;
			}
			set
			{
				if (_EventDate == value)
					return;
				_EventDate = value;
				OnPropertyChanged("EventDate");
			}
		}

		private string _Location;

		public string Location
		{
			get { return _Location;
			}
			set
			{
				if (_Location == value)
					return;
				_Location = value;
				OnPropertyChanged("Location");
				// EventDetails and Icon have no setters that notify for them on a status change,
				// so they are notified here, where their inputs change.
				OnPropertyChanged("EventDetails");
				OnPropertyChanged("Icon");
			}
		}

		public DateTime EventDateTime
		{
			get;
			set;
		}

		private DateTime? _UploadedTime;

		public DateTime? UploadedTime
		{
			get
			{
				return _UploadedTime;
			}
			set
			{
				if (_UploadedTime == value)
					return;
				_UploadedTime = value;
				OnPropertyChanged("UploadedTime");
				OnPropertyChanged("EventDetails");
				OnPropertyChanged("Icon");
			}
		}

		/// <summary>
		/// IsMedia and IsNotMedia raise no notifications of their own, and the Image setter
		/// notifies only Image.
		/// </summary>
		public bool IsMedia => Image != null;
		public bool IsNotMedia => !IsMedia;
		public bool IsUploading
		{
			get;
			set;
		}
		public string ImagePath
		{
			get;
			set;
		}
		public string EventUnit { get; set; }

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			// The null-conditional call skips raising when nothing is subscribed.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
