// Stand-in for Mono.Android's Java.Lang.Object, the base of Android's objects, and Java.IO.File.
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public void Dispose()
		{
		}
	}
}

namespace Java.IO
{
	public class File : Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = System.IO.Path.GetFullPath(path);
		}

		public string AbsolutePath { get; }
	}
}
