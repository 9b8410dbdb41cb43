/*
 * Gives shared code a new XLabs MediaPicker for Android through DependencyService, one for each
 * call.
 */
using Xamarin.Forms;
using XLabs.Platform.Services.Media;

[assembly: Dependency(typeof(TelbeTra.Droid.MediaPickerProxy))]

namespace TelbeTra.Droid
{
	public class MediaPickerProxy : IMediaPickerProxy
	{
		public MediaPicker GetPlatformMediaPicker()
		{
			return new MediaPicker();
		}
	}
}
