// Stand-in for Toasts.Forms.Plugin's abstractions: the toast notificator the shared code asks
// DependencyService for.
using System;
using System.Threading.Tasks;

namespace Toasts.Forms.Plugin.Abstractions
{
	public enum ToastNotificationType
	{
		Info,
		Success,
		Error,
		Warning
	}

	public interface IToastNotificator
	{
		/// <summary>True when the user tapped the toast, false when it went away unanswered.</summary>
		Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null);

		void HideAll();
	}
}
