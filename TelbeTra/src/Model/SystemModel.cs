/*
 * Two classes map the same System table, whose code reads only its first row. OldSystemModel
 * matches the columns Migration_v1 creates and seeds. SystemModel adds MaxSpeedKts, a column that
 * exists only after Migration_v2 has run.
 */
using System;
using SQLite;

namespace TelbeTra.Model
{
  [Table("System")]
  public class OldSystemModel
  {
    [AutoIncrement, PrimaryKey]
    public int Id { get; set; }

    public int CurrentVersion { get; set; }

    public int ResourceCnt { get; set; }

    public int ExecutionCnt { get; set; }

    public bool IsActivated { get; set; }

    public DateTime LastUpdate { get; set; }

    public int PositionAccuracy { get; set; }

    public int LoggingInterval { get; set; }

    public string ShortLengthUnit { get; set; }

    public int TrackWeight { get; set; }

    public string TrackColor { get; set; }

    public int UploadFrequency { get; set; }

    public int PhotoQuality { get; set; }

    public int DataPurging { get; set; }

    public int StartSegment { get; set; }

    public int CloseSegment { get; set; }

    public string ActivationKey { get; set; }

    public string YachtName { get; set; }

    public string Mmsi { get; set; }

    public string CallSign { get; set; }

    public string MinYAxis { get; set; }

    public string MaxYAxis { get; set; }

    public int FailPositions { get; set; }
  }

  [Table("System")]
  public class SystemModel : OldSystemModel
  {
    /// <summary>
    /// Migration_v2 adds this column with default 0 and then sets it to
    /// Constants.MaxKtsSpeedAllowed.
    /// </summary>
    public int MaxSpeedKts { get; set; }
  }
}
