/*
 * Maps rows of the Position table. SQLite assigns Id on insert, and the nullable PostedTime and
 * DeletedTime stay empty until set.
 */
using System;
using System.Globalization;
using SQLite;

namespace TelbeTra.Model
{
  [Table ("Position")]
  public class PositionModel
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public double Latitude { get; set; }
    
    public double Longitude { get; set; }

    public double Speed { get; set; }

    public double Accuracy { get; set; }

    public Guid GroupId { get; set; }

    public DateTime CreatedTime { get; set; }

    public DateTime? PostedTime { get; set; }

    public DateTime? DeletedTime { get; set; }

    /// <summary>
    /// For example, latitude 52.5 and longitude 4.25 give "52.5,4.25", even under a culture that
    /// writes decimals with commas.
    /// </summary>
    public string GetLatLng()
    {
      // Formats each double with the invariant culture, so the comma only separates the two.
      return Latitude.ToString(CultureInfo.InvariantCulture) + "," + Longitude.ToString(CultureInfo.InvariantCulture);
    }
  }
}
