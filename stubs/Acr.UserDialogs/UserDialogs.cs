// Stand-in for Acr.UserDialogs on Android: prompts and action sheets, shown as pending dialogs on
// the stand-in phone's screen and completed when the user's side answers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;

namespace Acr.UserDialogs
{
	public interface IUserDialogs
	{
		Task<PromptResult> PromptAsync(PromptConfig config);
		IDisposable ActionSheet(ActionSheetConfig config);
	}

	public static class UserDialogs
	{
		static IUserDialogs _instance;

		/// <summary>Throws until Init has been called.</summary>
		public static IUserDialogs Instance
		{
			get
			{
				if (_instance == null)
					throw new InvalidOperationException("Call UserDialogs.Init(activity) from the first activity before using UserDialogs.Instance");
				return _instance;
			}
		}

		public static void Init(Android.App.Activity activity)
		{
			// The activity argument is ignored here, while the real Android library keeps it to
			// find the activity its dialogs are shown on.
			_instance = new AndroidUserDialogs();
		}
	}

	public enum InputType
	{
		Default,
		Number,
		DecimalNumber,
		Email,
		Password,
		Phone,
		Name
	}

	public class PromptConfig
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public string OkText { get; set; } = "OK";
		public string CancelText { get; set; } = "Cancel";
		public bool IsCancellable { get; set; } = true;
		public InputType InputType { get; set; }
		/// <summary>The text the input starts with.</summary>
		public string Text { get; set; }
		public string Placeholder { get; set; }
	}

	public class PromptResult
	{
		public PromptResult(bool ok, string text)
		{
			Ok = ok;
			Text = text;
		}

		public bool Ok { get; }
		public string Text { get; }
	}

	public class ActionSheetOption
	{
		public ActionSheetOption(string text, Action action)
		{
			Text = text;
			Action = action;
		}

		public string Text { get; }
		public Action Action { get; }
	}

	public class ActionSheetConfig
	{
		public string Title { get; private set; }
		public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();
		public ActionSheetOption Cancel { get; private set; }

		public ActionSheetConfig SetTitle(string title)
		{
			Title = title;
			return this;
		}

		public ActionSheetConfig Add(string text, Action action = null)
		{
			Options.Add(new ActionSheetOption(text, action));
			return this;
		}

		public ActionSheetConfig SetCancel(string text = "Cancel", Action action = null)
		{
			Cancel = new ActionSheetOption(text, action);
			return this;
		}
	}

	class AndroidUserDialogs : IUserDialogs
	{
		/// <summary>Buttons: OK, and Cancel when cancellable. An answer without typed text keeps the
		/// prompt's initial text.</summary>
		public Task<PromptResult> PromptAsync(PromptConfig config)
		{
			var result = new TaskCompletionSource<PromptResult>();
			var buttons = config.IsCancellable ? new[] { config.OkText, config.CancelText } : new[] { config.OkText };
			Emulator.Screen.Show(new Dialog(config.Title, config.Message, buttons, true,
				(button, text) => result.TrySetResult(new PromptResult(button == config.OkText, text ?? config.Text))));
			return result.Task;
		}

		/// <summary>The chosen option's action runs on the main thread; disposing ignores a later answer.</summary>
		public IDisposable ActionSheet(ActionSheetConfig config)
		{
			var sheet = new Sheet();
			var options = config.Options.ToList();
			if (config.Cancel != null)
				options.Add(config.Cancel);
			Emulator.Screen.Show(new Dialog(config.Title, null, options.Select(o => o.Text).ToArray(), false, (button, text) =>
			{
				if (!sheet.Disposed)
					options.First(o => o.Text == button).Action?.Invoke();
			}));
			return sheet;
		}

		class Sheet : IDisposable
		{
			public bool Disposed { get; private set; }

			public void Dispose()
			{
				Disposed = true;
			}
		}
	}
}
