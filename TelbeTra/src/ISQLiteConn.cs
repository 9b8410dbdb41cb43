using SQLite;

namespace TelbeTra
{
	/// <summary>
	/// A single method that supplies a SQLiteConnection from the sqlite-net library to callers.
	/// </summary>
	public interface ISQLiteConn
	{
		SQLiteConnection GetConnection ();
	}
}
