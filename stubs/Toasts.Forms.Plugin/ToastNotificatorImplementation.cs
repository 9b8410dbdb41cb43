// Stand-in for Toasts.Forms.Plugin's Android notificator: toasts shown on the stand-in phone's
// screen (Emulator.Screen.Toasts) until their duration ends or HideAll.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace Toasts.Forms.Plugin.Droid
{
	public class ToastNotificatorImplementation : IToastNotificator
	{
		// One screen: any instance hides the toasts of all.
		static readonly List<Toast> _shown = new List<Toast>();

		public static void Init(Android.App.Activity activity)
		{
			DependencyService.Register<IToastNotificator, ToastNotificatorImplementation>();
		}

		public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null)
		{
			var toast = new Toast(title + ": " + description);
			lock (_shown)
				_shown.Add(toast);
			lock (Emulator.Screen.Toasts)
				Emulator.Screen.Toasts.Add(toast.Text);
			Emulator.Screen.Print("[toast] " + toast.Text);
			Task.Delay(duration < TimeSpan.Zero ? TimeSpan.Zero : duration).ContinueWith(t => Hide(toast));
			return toast.Result.Task;
		}

		public void HideAll()
		{
			Toast[] shown;
			lock (_shown)
				shown = _shown.ToArray();
			if (shown.Count(Hide) > 0)
				Emulator.Screen.Print("[toasts hidden]");
		}

		/// <summary>False when the toast was already gone.</summary>
		static bool Hide(Toast toast)
		{
			lock (_shown)
				if (!_shown.Remove(toast))
					return false;
			lock (Emulator.Screen.Toasts)
				Emulator.Screen.Toasts.Remove(toast.Text);
			toast.Result.TrySetResult(false);
			return true;
		}

		class Toast
		{
			public Toast(string text)
			{
				Text = text;
			}

			public string Text { get; }
			public TaskCompletionSource<bool> Result { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		}
	}
}
