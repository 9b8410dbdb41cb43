/*
 * Maps rows of the Weather table; every weather reading is stored as a string, and SQLite assigns
 * Id on insert.
 */
using SQLite;

namespace TelbeTra.Model
{
  [Table("Weather")]
  public class WeatherModel
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public string WindDirection { get; set; }

    public string WindSpeed { get; set; }

    public string Cloudiness { get; set; }

    public string Rain { get; set; }

    public string AirPressure { get; set; }

    public string RelativeHumidity { get; set; }

    public string AirTemp { get; set; }

    public string WaterTemp { get; set; }

    public string WaveHeight { get; set; }

  }
}
