using System;
using System.Globalization;
using System.Linq;
using TelbeTra.Model;

namespace TelbeTra
{
	/// <summary>
	/// The user's settings, read from the System row when first used and again by Reload.
	/// </summary>
	public static class Settings
	{
		private static SystemModel _system;

		public static event EventHandler OnSettingsChanged;

		private static SystemModel Row
		{
			get
			{
				if (_system == null)
					_system = DbUtil.GetDb().Table<SystemModel>().FirstOrDefault();
				return _system;
			}
		}

		public static void Reload()
		{
			_system = null;
			OnSettingsChanged?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>
		/// Null means an automatic range: "Auto", blank or not a number.
		/// </summary>
		public static double? GraphYMin => ToAxisValue(Row.MinYAxis);
		public static double? GraphYMax => ToAxisValue(Row.MaxYAxis);
		public static int UploaderSecond => Row.UploadFrequency;
		public static int PurgingDays => Row.DataPurging;
		public static StartSegmentAction StartSegment => (StartSegmentAction)Row.StartSegment;
		public static StopSegmentAction StopSegment => (StopSegmentAction)Row.CloseSegment;
		public static PhotoQuality PhotoQuality => (PhotoQuality)Row.PhotoQuality;
		public static int MaxKtsSpeed => Row.MaxSpeedKts;

		/// <summary>
		/// Metres from the course line within which a fix is not stored.
		/// </summary>
		public static double LoggingAccuracy => Row.PositionAccuracy;

		/// <summary>
		/// Minutes after which a fix is stored even on course.
		/// </summary>
		public static double LoggingInterval => Row.LoggingInterval;

		private static double? ToAxisValue(string value)
		{
			double result;
			return double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result) ? result : (double?)null;
		}
	}
}
