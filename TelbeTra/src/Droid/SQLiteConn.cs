using System.IO;
using SQLite;
using Xamarin.Forms;

[assembly: Dependency(typeof(TelbeTra.Droid.SQLiteConn))]

namespace TelbeTra.Droid
{
	/// <summary>
	/// One connection to the app's database in its files folder, shared by the app and the
	/// location service.
	/// </summary>
	public class SQLiteConn : ISQLiteConn
	{
		private static readonly object _lock = new object();
		private static SQLiteConnection _connection;

		public SQLiteConnection GetConnection()
		{
			lock (_lock)
			{
				if (_connection == null)
				{
					var folder = global::Android.App.Application.Context.FilesDir.AbsolutePath;
					_connection = new SQLiteConnection(Path.Combine(folder, "TelbeTra.db3"));
				}
				return _connection;
			}
		}
	}
}
