namespace TelbeTra
{
	/// <summary>
	/// Eleven view names numbered implicitly from zero, so Login is the default.
	/// </summary>
	public enum NameView
	{
		Login,
		Register,
		Main,
		Map,
		CreateEvent,
		EditEvent,
		Weather,
		Camera,
		Browser,
		Emergency,
		Settings
	}
}
