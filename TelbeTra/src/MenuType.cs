namespace TelbeTra
{
	/// <summary>
	/// Six menu entries numbered implicitly from zero, so Logger is the default.
	/// </summary>
	public enum MenuType
	{
		Logger,
		Logbook,
		Manual,
		YachSpecs,
		Emergency,
		Settings
	}
}
