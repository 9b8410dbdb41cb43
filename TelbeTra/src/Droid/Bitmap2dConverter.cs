using System;
using System.IO;
using Android.Graphics;
using Xamarin.Forms;

[assembly: Dependency(typeof(TelbeTra.Droid.Bitmap2dConverter))]

namespace TelbeTra.Droid
{
	/// <summary>
	/// Image work with Android's bitmaps.
	/// </summary>
	public class Bitmap2dConverter : IBitmap2dConverter
	{
		/// <summary>
		/// The bitmap's pixels as PNG bytes.
		/// </summary>
		public byte[] ConvertByteArray(Bitmap2d bitmap)
		{
			var image = Bitmap.CreateBitmap(bitmap.ToPixels(), bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
			return Compress(image, Bitmap.CompressFormat.Png);
		}

		/// <summary>
		/// A copy of the photo beside it, scaled to a quarter (Low), half (Medium) or full (Best) size.
		/// </summary>
		public string ResizeImage(string imagePath, PhotoQuality quality)
		{
			var scale = quality == PhotoQuality.Low ? 0.25 : quality == PhotoQuality.Medium ? 0.5 : 1;
			var image = BitmapFactory.DecodeFile(imagePath);
			var resized = Bitmap.CreateScaledBitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)), true);
			var path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(imagePath),
				System.IO.Path.GetFileNameWithoutExtension(imagePath) + "_" + quality + ".jpg");
			File.WriteAllBytes(path, Compress(resized, Bitmap.CompressFormat.Jpeg));
			return path;
		}

		public byte[] ResizeImage(byte[] image, int width, int height)
		{
			var bitmap = BitmapFactory.DecodeByteArray(image, 0, image.Length);
			return Compress(Bitmap.CreateScaledBitmap(bitmap, width, height, true), Bitmap.CompressFormat.Jpeg);
		}

		/// <summary>
		/// A thumbnail whose longer side is maxWidthHeight.
		/// </summary>
		public ImageSource GetScaledImage(string imagePath, int maxWidthHeight)
		{
			var image = BitmapFactory.DecodeFile(imagePath);
			if (image == null)
			{
				return null;
			}
			var scale = (double)maxWidthHeight / Math.Max(image.Width, image.Height);
			var thumbnail = Bitmap.CreateScaledBitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)), true);
			var bytes = Compress(thumbnail, Bitmap.CompressFormat.Png);
			return ImageSource.FromStream(() => new MemoryStream(bytes));
		}

		private static byte[] Compress(Bitmap bitmap, Bitmap.CompressFormat format)
		{
			using (var stream = new MemoryStream())
			{
				bitmap.Compress(format, 90, stream);
				return stream.ToArray();
			}
		}
	}
}
