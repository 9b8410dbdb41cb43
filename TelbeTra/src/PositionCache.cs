using System;
using System.Collections.Generic;
using System.Linq;

namespace TelbeTra
{
	/// <summary>
	/// This run's positions, oldest first, grouped into track segments by GroupId.
	/// </summary>
	public static class PositionCache
	{
		private static readonly List<GeoLocation> _positions = new List<GeoLocation>();

		public static Guid CurrentGroupId { get; private set; } = Guid.NewGuid();

		public static GeoLocation[] Positions
		{
			get { lock (_positions) return _positions.ToArray(); }
		}

		/// <summary>
		/// Replaces the cache with stored positions, oldest first; the newest one's group becomes current.
		/// </summary>
		public static void InitCache(GeoLocation[] locations, bool isRecord)
		{
			lock (_positions)
			{
				_positions.Clear();
				foreach (var location in locations)
				{
					location.IsRecord = isRecord;
					_positions.Add(location);
				}
				if (_positions.Count > 0)
					CurrentGroupId = _positions.Last().GroupId;
			}
		}

		/// <summary>
		/// Appends a live fix to the current group.
		/// </summary>
		public static void Add(GeoLocation location)
		{
			lock (_positions)
			{
				location.GroupId = CurrentGroupId;
				_positions.Add(location);
			}
		}

		public static int GetRecordCount()
		{
			lock (_positions) return _positions.Count(x => x.IsRecord);
		}

		public static void NewGroupId()
		{
			CurrentGroupId = Guid.NewGuid();
		}

		public static GeoLocation[] GetGroupLocation()
		{
			lock (_positions) return _positions.Where(x => x.GroupId == CurrentGroupId).ToArray();
		}

		public static GeoLocation[] GetGroupLocation(DateTime since)
		{
			return GetGroupLocation().Where(x => x.Time >= since).ToArray();
		}

		public static GeoLocation GetGroupLatestLocation()
		{
			return GetGroupLocation().LastOrDefault();
		}

		public static LocationStat[] GetCurrentGroupStats()
		{
			return ToStats(GetGroupLocation());
		}

		public static LocationStat[] GetCurrentGroupStats(DateTime since)
		{
			return ToStats(GetGroupLocation(since));
		}

		/// <summary>
		/// The current group's last leg; null with fewer than two positions.
		/// </summary>
		public static LocationStat GetLatestStats()
		{
			var locations = GetGroupLocation();
			return locations.Length < 2 ? null : ToStats(locations.Skip(locations.Length - 2).ToArray())[0];
		}

		public static void Clear()
		{
			lock (_positions) _positions.Clear();
		}

		private static LocationStat[] ToStats(GeoLocation[] locations)
		{
			return locations.Zip(locations.Skip(1), (from, to) => new LocationStat
			{
				From = from,
				To = to,
				Time = to.Time,
				Distance = from.Distance(to, GeoDistanceUnit.Miles),
				Speed = from.Speed(to, GeoSpeedUnit.Knot)
			}).ToArray();
		}
	}
}
