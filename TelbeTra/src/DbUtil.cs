/*
 * Returns the SQLite connection from whichever ISQLiteConn implementation the Xamarin.Forms
 * DependencyService supplies for the platform.
 */
using Xamarin.Forms;
using SQLite;

namespace TelbeTra
{
    public static class DbUtil
    {
        public static SQLiteConnection GetDb()
        {            
            return DependencyService.Get<ISQLiteConn>().GetConnection();
        }
    }
}
