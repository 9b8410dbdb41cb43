using System.IO;
using Android.App;
using Xamarin.Forms;

[assembly: Dependency(typeof(TelbeTra.Droid.Reader))]

namespace TelbeTra.Droid
{
	/// <summary>
	/// Reads a text file of the app's assets.
	/// </summary>
	public class Reader : IReader
	{
		public string ReadText(string fileName)
		{
			using (var reader = new StreamReader(global::Android.App.Application.Context.Assets.Open(fileName)))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
