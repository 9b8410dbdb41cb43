namespace TelbeTra
{
	/// <summary>
	/// Three speed units numbered implicitly from zero, so Knot is the default.
	/// </summary>
	public enum GeoSpeedUnit
	{
		Knot,
		MeterSecond,
		KiloMeterHour

	}
}
