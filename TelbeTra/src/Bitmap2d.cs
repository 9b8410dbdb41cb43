/*
 * Holds a grid of colours stored row by row, where pixel (x, y) sits at index y * Width + x. It
 * converts the grid to packed ARGB integers and can invert the colour channels while leaving alpha
 * alone.
 */
using System.Drawing;

namespace TelbeTra
{
	public class Bitmap2d
	{
		public int Width { get; set; }
		public int Height { get; set; }
		public Color[] Pixels { get; set; }
		public bool Invert { get; set; }

		public Bitmap2d(int width, int height)
		{
			Width = width;
			Height = height;
			Pixels = new Color[Width * Height];
		}

		public int[] ToPixels()
		{
			int[] returnValue = new int[Pixels.Length];
			for (int i = 0; i < returnValue.Length; i++)
			{
				var color = Pixels[i];
				// Inverting maps each colour channel c to 255 - c, so R = 10 becomes 245, while
				// alpha is copied unchanged.
				returnValue[i] = Invert ? Color.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B).ToArgb() : color.ToArgb();
			}
			return returnValue;
		}

		public void SetPixel(int x, int y, Color color)
		{
			Pixels[y * Width + x] = color;
		}

		public Color GetPixel(int x, int y)
		{
			return Pixels[y * Width + x];
		}

	}
}
