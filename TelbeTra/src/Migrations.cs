/*
 * Keeps the local SQLite schema current. Each Migration subclass sets a version number and an Up
 * step; Register adds instances to a static list, and Update runs each registered Up in
 * registration order. Migration_v1 creates every table and a default settings row when the System
 * table is absent. Migration_v2 adds the MaxSpeedKts column to System and records version 2 in its
 * single row. Each migration gets its connection from the ISQLiteConn service when constructed.
 */
using System;
using Xamarin.Forms;
using SQLite;
using TelbeTra.Model;
using System.Collections.Generic;
using System.Linq;

namespace TelbeTra
{
  // Base class for all migration
  public abstract class Migration
  {
    /// <summary>
    /// GetMigrations returns a copy sorted by Version, but Update walks this list as registered, so
    /// v1 must be registered before v2 for the System row to exist.
    /// </summary>
    private static List<Migration> _migrations = new List<Migration>();

    protected SQLiteConnection Db { set; get; }

    public int Version { get; set; }

    public Migration()
    {
      Db = DependencyService.Get<ISQLiteConn>().GetConnection();
    }

    public abstract void Up();

    public void Down()
    {

    }

    public static void Register(Migration migration)
    {
      _migrations.Add(migration);
    }

    public static Migration[] GetMigrations()
    {
      return _migrations.OrderBy(x => x.Version).ToArray();
    }

    // Execute all migration sequentially
    public static void Update()
    {
      foreach(var migration in _migrations)
      {
        migration.Up();
      }
    }
  }
  
  public class Migration_v2 : Migration
  {
    public Migration_v2()
    {
      Version = 2;
    }

    public override void Up()
    {
      var sys = Db.Table<SystemModel>().FirstOrDefault();
      // With CurrentVersion 0 or 1 the column is added and the version becomes 2; once 2 is stored
      // this step is skipped, so rerunning Update does not add the column twice.
      if(sys.CurrentVersion == 0 || sys.CurrentVersion != Version)
      {
        Db.Execute("ALTER TABLE System ADD MaxSpeedKts int NOT NULL default(0)");
        sys.CurrentVersion = Version;
        // The column's default of 0 on the existing row is replaced with
        // Constants.MaxKtsSpeedAllowed.
        sys.MaxSpeedKts = Constants.MaxKtsSpeedAllowed;

        Db.Update(sys);
        Db.SaveTransactionPoint();
      }
    }
  }

  public class Migration_v1 : Migration
  {
    public Migration_v1()
    {
      Version = 1;
    }

    public override void Up()
    {
      // The System table serves as the marker: when it exists, no table is created and no row
      // inserted, so existing data is kept.
      bool isExist = IsTableExists(Db, "System");
      if(!isExist)
      {
        Seed();
      }
    }

    private void Seed()
    {
      // OldSystemModel creates System without MaxSpeedKts, which leaves that column for
      // Migration_v2.
      Db.CreateTable<OldSystemModel>();
      Db.CreateTable<EventTypeModel>();
      Db.CreateTable<EventModel>();
      Db.CreateTable<PositionModel>();
      Db.CreateTable<WeatherModel>();

      // A null ActivationKey keeps the activation-gated menu entries inactive until a key is
      // stored.
      Db.Insert(new OldSystemModel
      {
        Id = 1,
        PositionAccuracy = 5,
        LoggingInterval = 15,
        TrackWeight = 5,
        TrackColor = "Red",
        UploadFrequency = 30,
        PhotoQuality = 1,
        DataPurging = 2,
        IsActivated = false,
        ActivationKey = null,
        MaxYAxis = "Auto",
        MinYAxis = "Auto",
        CloseSegment = 0, StartSegment = 0
      });

      Db.SaveTransactionPoint();
      Db.Commit();
    }

    bool IsTableExists(SQLiteConnection connection, string tableName)
    {
      // Counts the sqlite_master rows of type 'table' with the given name, passed as a bound
      // parameter; any count above 0 means the table exists.
      var cmd = connection.CreateCommand(@"
                    SELECT COUNT(*) FROM sqlite_master 
                    WHERE type = 'table' AND name = @name", tableName);

      return cmd.ExecuteScalar<int>() > 0;
    }
  }
}
