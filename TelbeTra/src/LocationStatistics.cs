namespace TelbeTra
{
	/// <summary>
	/// Speeds in knots, distances in miles, heading in degrees; all 0 until there are positions.
	/// </summary>
	public class LocationStatistics
	{
		public double MaxSpeedVal { get; set; }
		public double MinSpeedVal { get; set; }
		public double AverageSpeedVal { get; set; }
		public double DistanceVal { get; set; }
		public double HeadingVal { get; set; }
		public double CrowDistanceVal { get; set; }
	}
}
