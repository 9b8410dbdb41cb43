using System;

namespace TelbeTra
{
	/// <summary>
	/// The leg between two consecutive positions: distance in miles, speed in knots, time of To.
	/// </summary>
	public class LocationStat
	{
		public GeoLocation From { get; set; }
		public GeoLocation To { get; set; }
		public DateTime Time { get; set; }
		public double Distance { get; set; }
		public double Speed { get; set; }
	}
}
