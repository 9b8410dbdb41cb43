// Stand-in for Android.Graphics: bitmaps decoded, scaled and compressed, handed on to SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		readonly SKBitmap _bitmap;

		Bitmap(SKBitmap bitmap)
		{
			_bitmap = bitmap;
		}

		internal static Bitmap Wrap(SKBitmap bitmap) => bitmap == null ? null : new Bitmap(bitmap);

		public int Width => _bitmap.Width;
		public int Height => _bitmap.Height;

		public sealed class Config : Java.Lang.Object
		{
			public static readonly Config Argb8888 = new Config();
		}

		public enum CompressFormat
		{
			Jpeg,
			Png
		}

		/// <summary>A bitmap from ARGB colours, row by row.</summary>
		public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config)
		{
			// The config argument is ignored in this stub, unlike Android, which builds the bitmap
			// in that config; here pixels are always stored as unpremultiplied BGRA.
			var bitmap = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					bitmap.SetPixel(x, y, (SKColor)(uint)colors[y * width + x]);
			return new Bitmap(bitmap);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
			return new Bitmap(src._bitmap.Resize(new SKImageInfo(dstWidth, dstHeight), sampling));
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (var image = SKImage.FromBitmap(_bitmap))
			using (var data = image.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
			{
				if (data == null)
					return false;
				data.SaveTo(stream);
				return true;
			}
		}

		public int GetPixel(int x, int y)
		{
			return (int)(uint)_bitmap.GetPixel(x, y);
		}

		public void Recycle()
		{
			_bitmap.Dispose();
		}
	}

	public static class BitmapFactory
	{
		/// <summary>Null when the file can't be decoded, as on Android.</summary>
		public static Bitmap DecodeFile(string pathName)
		{
			return File.Exists(pathName) ? Bitmap.Wrap(SKBitmap.Decode(pathName)) : null;
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			return Bitmap.Wrap(SKBitmap.Decode(new MemoryStream(data, offset, length)));
		}
	}
}
