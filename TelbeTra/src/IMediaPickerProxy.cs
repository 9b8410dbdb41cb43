using XLabs.Platform.Services.Media;

namespace TelbeTra
{
	/// <summary>
	/// A single method that supplies the platform's XLabs MediaPicker instance to shared code.
	/// </summary>
	public interface IMediaPickerProxy
	{
		MediaPicker GetPlatformMediaPicker ();
	}
}
