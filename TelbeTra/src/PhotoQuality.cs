namespace TelbeTra
{
	/// <summary>
	/// Byte-backed quality levels from Low to Best, taken by IBitmap2dConverter's path-based
	/// ResizeImage.
	/// </summary>
	public enum PhotoQuality : byte
	{
		Low,
		Medium,
		Best
	}
}
