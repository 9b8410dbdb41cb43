/*
 * Maps rows of the EventType table. ResourceId is a non-incrementing string key, so callers must
 * supply a unique value. Min and Max may be null.
 */
using System;
using SQLite;

namespace TelbeTra.Model
{
  [Table ("EventType")]
  public class EventTypeModel
  {
    [PrimaryKey]
    public string ResourceId { get; set; }

    public string ShortName { get; set; }

    public string Icon { get; set; }

    public string Folder { get; set; }

    public string DataType { get; set; }

    public double? Min { get; set; }

    public double? Max { get; set; }

    public string UnitSymbol { get; set; }

    public bool Bookmark { get; set; }

    public int SortOrder { get; set; }

    public string Choices { get; set; }

    public DateTime CreatedTime { get; set; }
  }
}
