/*
 * Converts a Bitmap2d to bytes, resizes images given by path or bytes, and loads scaled
 * ImageSources.
 */
using Xamarin.Forms;

namespace TelbeTra
{
	public interface IBitmap2dConverter
	{
		byte[] ConvertByteArray (Bitmap2d bitmap);

		string ResizeImage (string imagePath, PhotoQuality quality);
		byte[] ResizeImage (byte[] image, int width, int height);
		ImageSource GetScaledImage (string imagePath, int maxWidthHeight);
	}
}
