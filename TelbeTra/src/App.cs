/*
 * Sets up the application when it is constructed. It adds a shared loading-indicator resource,
 * registers and applies two database migrations, and then calls Setup. Setup reads the first
 * stored system record and gives its activation key to the web API only when the key is non-empty
 * and the record is activated, then sets the main page.
 */
using Xamarin.Forms;
using System.Linq;
using SQLite;

namespace TelbeTra
{
	public class App : Application
	{

		public App()
		{
			// Shared by the pages that show a spinner while a request runs.
			Resources = new ResourceDictionary { { "LoadingIndicator", new ActivityIndicator { IsRunning = true } } };

			// Both migrations are registered before Update runs, and Setup only queries the
			// database after Update returns.
			Migration.Register(new Migration_v1());
			Migration.Register(new Migration_v2());
			Migration.Update();

			Setup();
		}

		public void Setup()
		{
			SQLiteConnection _conn = DbUtil.GetDb();
			var system = _conn.Table<Model.SystemModel>().FirstOrDefault();

			if (!string.IsNullOrEmpty(system.ActivationKey) && system.IsActivated)
			{
				WebService.Api.SetActivationKey(system.ActivationKey);
			}

			MainPage = new Layout();
		}

		protected override void OnStart()
		{

		}

		protected override void OnSleep()
		{

		}

		protected override void OnResume()
		{

		}
	}
}
