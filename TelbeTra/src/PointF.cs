/*
 * A 2D point that can step along a straight line to another point with Bresenham's algorithm.
 */
using System;
using System.Collections.Generic;

namespace TelbeTra
{
	public class PointF
	{
		public double X
		{
			get;
			set;
		}

		public double Y
		{
			get;
			set;
		}

		private static void Swap<T>(ref T lhs, ref T rhs) { T temp; temp = lhs; lhs = rhs; rhs = temp; }

		public PointF(double x, double y)
		{
			X = x;
			Y = y;
		}

		public IEnumerable<PointF> LineTo(PointF p2)
		{
			double x0 = X;
			double y0 = Y;
			double x1 = p2.X;
			double y1 = p2.Y;

			// Steep lines swap axes so x is the longer axis, swapped back on yield; endpoints are
			// ordered so x rises, so output may start at p2.
			bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);
			if (steep) { Swap<double>(ref x0, ref y0); Swap<double>(ref x1, ref y1); }
			if (x0 > x1) { Swap<double>(ref x0, ref x1); Swap<double>(ref y0, ref y1); }

			double dx = x1 - x0;
			double dy = Math.Abs(y1 - y0);

			// Starting the error at half of dx rounds y to the nearest step: from (0,0) to (4,2)
			// this yields (0,0), (1,0), (2,1), (3,1), (4,2).
			double error = dx / 2.0f;
			double ystep;
			double y = y0;

			ystep = (y0 < y1) ? 1 : -1;

			double x;
			for (x = x0; x <= x1; x++)
			{
				yield return (steep ? new TelbeTra.PointF(y, x) : new TelbeTra.PointF(x, y));

				error -= dy;
				if (error < 0)
				{
					y += ystep;
					error += dx;
				}
			}
		}
	}
}
