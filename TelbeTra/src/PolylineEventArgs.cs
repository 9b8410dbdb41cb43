using System;
using System.Collections.Generic;

namespace TelbeTra
{
	/// <summary>
	/// Event data holding the points of a polyline.
	/// </summary>
	public class PolylineEventArgs : EventArgs
	{
		public IList<GeoLocation> Positions { get; set; }
	}
}
