using System;

namespace TelbeTra
{
	/// <summary>
	/// A single method that returns the text read for a given file name.
	/// </summary>
	public interface IReader
	{
		String ReadText (String fileName);
	}
}
