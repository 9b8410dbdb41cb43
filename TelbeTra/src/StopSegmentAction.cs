namespace TelbeTra
{
	/// <summary>
	/// Byte-backed options Ask, AlwaysClose and ServerDecide; Ask is the zero default.
	/// </summary>
	public enum StopSegmentAction : byte
	{
		Ask,
		AlwaysClose,
		ServerDecide
	}
}
