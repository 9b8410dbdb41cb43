namespace TelbeTra
{
	/// <summary>
	/// Four distance units numbered implicitly from zero, so Miles is the default.
	/// </summary>
	public enum GeoDistanceUnit
	{
		Miles,
		Meters,
		Kilometers,
		NauticalMiles
	}
}
