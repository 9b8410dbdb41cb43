namespace TelbeTra
{
	/// <summary>
	/// A single method that reports through a bool whether internet access is available.
	/// </summary>
	public interface IConnectivity
	{
		bool IsInternetAvailable ();
	}
}
