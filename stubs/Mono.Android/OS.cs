// Stand-in for Android.OS: bundles, binders and the power manager's wake locks.
using System;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public interface IBinder
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}

	[Flags]
	public enum WakeLockFlags
	{
		Partial = 1
	}

	public class PowerManager : Java.Lang.Object
	{
		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
		{
			return new WakeLock(tag);
		}

		/// <summary>The wake lock held now, if any (the device's side reads it).</summary>
		public static WakeLock Held { get; private set; }

		public class WakeLock : Java.Lang.Object
		{
			internal WakeLock(string tag)
			{
				Tag = tag;
			}

			public string Tag { get; }
			public bool IsHeld { get; private set; }

			public void Acquire()
			{
				IsHeld = true;
				Held = this;
			}

			public void Release()
			{
				if (!IsHeld)
					throw new InvalidOperationException("WakeLock under-locked " + Tag);
				IsHeld = false;
				if (Held == this)
					Held = null;
			}
		}
	}

	public class Looper : Java.Lang.Object
	{
	}
}
