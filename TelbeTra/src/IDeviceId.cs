using System;
namespace TelbeTra
{
	/// <summary>
	/// A single method that returns a device identifier as a string.
	/// </summary>
	public interface IDeviceId
	{
		String GetDeviceId ();
	}
}
