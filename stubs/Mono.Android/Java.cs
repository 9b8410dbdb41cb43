// Stand-in for Mono.Android's Java.Lang.Object, the base of Android's objects.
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
