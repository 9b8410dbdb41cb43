/*
 * Maps rows of the SQLite Event table, which Migration_v1 creates. SQLite assigns Id on insert,
 * and the nullable PostedTime and DeletedTime columns stay empty until set.
 */
using System;
using SQLite;

namespace TelbeTra.Model
{
  [Table ("Event")]
  public class EventModel
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public string ResourceId { get; set; }

    public string ServerEventId { get; set; }

    public string Value { get; set; }

    public string LatLng { get; set; }

    public bool IsMedia { get; set; }

    public string MediaPath { get; set; }

    public int FailCount { get; set; }

    public bool IsUpdated { get; set; }

    public DateTime CreatedTime { get; set; }

    public DateTime? PostedTime { get; set; }

    public DateTime? DeletedTime { get; set; }
  }
}
