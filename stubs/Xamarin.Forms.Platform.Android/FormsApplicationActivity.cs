// Stand-in for Xamarin.Forms' Android application activity: it shows the app's pages as Android's
// renderers do (Appearing and Disappearing posted to the main thread after a page is set, pushed
// or popped; the registered renderers created for the elements of a shown page) and shows the
// pages' alerts and action sheets as pending dialogs on the stand-in phone's screen.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Android;
using Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : Activity
	{
		readonly List<Page> _shown = new List<Page>();
		readonly HashSet<object> _watched = new HashSet<object>();
		readonly ConditionalWeakTable<Element, IVisualElementRenderer> _renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
		Application _application;
		bool _refreshPosted;
		string _lastPrinted;

		protected void LoadApplication(Application application)
		{
			_application = application;
			Application.SetCurrentApplication(application);
			MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, args) =>
				Emulator.Screen.Show(new Dialog(args.Title, args.Message, new[] { args.Accept, args.Cancel }, false,
					(button, text) => args.SetResult(button == args.Accept))));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, args) =>
				Emulator.Screen.Show(new Dialog(args.Title, null, args.Buttons.Concat(new[] { args.Destruction, args.Cancel }).ToArray(), false,
					(button, text) => args.SetResult(button))));
			Watch(application);
			Emulator.Post(application.SendStart);
			PostRefresh();
		}

		void Watch(object item)
		{
			if (!_watched.Add(item))
				return;
			if (item is INotifyPropertyChanged bindable)
				bindable.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == "MainPage" || e.PropertyName == "Detail" || e.PropertyName == "Master"
						|| e.PropertyName == "IsPresented" || e.PropertyName == "CurrentPage" || e.PropertyName == "Title")
						PostRefresh();
				};
			if (item is Page page)
				((INotifyCollectionChanged)page.ToolbarItems).CollectionChanged += (s, e) => PostRefresh();
		}

		void PostRefresh()
		{
			if (_refreshPosted)
				return;
			_refreshPosted = true;
			Emulator.Post(Refresh);
		}

		/// <summary>Sends Disappearing to the pages no longer shown and Appearing to the newly shown.</summary>
		void Refresh()
		{
			_refreshPosted = false;
			var shown = Shown(_application.MainPage).ToList();
			foreach (var page in _shown.Where(p => !shown.Contains(p)).Reverse().ToArray())
				page.SendDisappearing();
			var appearing = shown.Where(p => !_shown.Contains(p)).ToArray();
			_shown.Clear();
			_shown.AddRange(shown);
			foreach (var page in shown)
				Watch(page);
			PrintScreen();
			foreach (var page in appearing)
			{
				// A page's alerts wait until the platform shows it.
				page.IsPlatformEnabled = true;
				CreateRenderers(page);
				page.SendAppearing();
			}
		}

		static IEnumerable<Page> Shown(Page page)
		{
			if (page == null)
				yield break;
			yield return page;
			IEnumerable<Page> children = Enumerable.Empty<Page>();
			// The detail stays shown under the open menu, as on Android.
			if (page is MasterDetailPage master)
				children = Shown(master.Detail).Concat(master.IsPresented ? Shown(master.Master) : Enumerable.Empty<Page>());
			else if (page is IPageContainer<Page> container)
				children = Shown(container.CurrentPage);
			foreach (var child in children)
				yield return child;
		}

		void PrintScreen()
		{
			var page = _shown.LastOrDefault();
			var toolbar = _shown.SelectMany(p => p.ToolbarItems).Select(t => "[" + t.Text + "]");
			var line = "[page] " + page?.Title + (toolbar.Any() ? "  toolbar: " + string.Join(" ", toolbar) : "");
			if (line != _lastPrinted)
				Emulator.Screen.Print(line);
			_lastPrinted = line;
		}

		/// <summary>The registered renderers, once for each element of the page.</summary>
		void CreateRenderers(Element element)
		{
			var handler = Registrar.Registered.GetHandlerType(element.GetType());
			if (handler != null && element is VisualElement visual && !_renderers.TryGetValue(element, out _))
			{
				var renderer = (IVisualElementRenderer)System.Activator.CreateInstance(handler, this);
				_renderers.Add(element, renderer);
				renderer.SetElement(visual);
			}
			foreach (var child in ((IElementController)element).LogicalChildren)
				if (!(child is Page))
					CreateRenderers(child);
		}
	}
}
