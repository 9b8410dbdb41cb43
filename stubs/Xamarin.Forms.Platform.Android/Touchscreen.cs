// Stand-in for the phone's touchscreen over Xamarin.Forms' Android platform: the user's side.
// It reads what the shown page holds and taps, types and picks on it. Call it on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Xamarin.Forms.Platform.Android
{
	public static class Touchscreen
	{
		static Page Root => Application.Current?.MainPage;

		/// <summary>The page on top of the screen: the open menu, else the detail's current page.</summary>
		public static Page VisiblePage
		{
			get
			{
				var page = Root;
				while (true)
				{
					if (page is MasterDetailPage master)
						page = master.IsPresented ? master.Master : master.Detail;
					else if (page is IPageContainer<Page> container && container.CurrentPage != null)
						page = container.CurrentPage;
					else
						return page;
				}
			}
		}

		public static IEnumerable<ToolbarItem> ToolbarItems
		{
			get
			{
				for (Element page = VisiblePage; page != null; page = page.Parent)
					if (page is Page p)
						foreach (var item in p.ToolbarItems)
							yield return item;
			}
		}

		/// <summary>The visible elements of the shown page, parents first.</summary>
		public static IEnumerable<Element> Views => Visible(VisiblePage);

		static IEnumerable<Element> Visible(Element element)
		{
			if (element == null || element is VisualElement v && !v.IsVisible)
				yield break;
			yield return element;
			foreach (var child in ((IElementController)element).LogicalChildren)
				foreach (var e in Visible(child))
					yield return e;
		}

		public static T Find<T>(string nameOrText) where T : Element
		{
			return Views.OfType<T>().FirstOrDefault(e => Matches(e, nameOrText));
		}

		static bool Matches(Element e, string key)
		{
			return e.StyleId == key || Text(e) == key || (e as Entry)?.Placeholder == key || (e as Picker)?.Title == key
				|| e.GetType().Name == key;
		}

		static string Text(Element e)
		{
			return (e as Label)?.Text ?? (e as Button)?.Text ?? (e as Entry)?.Text;
		}

		/// <summary>Taps a toolbar item, a button, a view with a tap gesture, a list row, a table cell or a tab, by its text or name.</summary>
		public static void Tap(string nameOrText)
		{
			var item = ToolbarItems.FirstOrDefault(t => t.Text == nameOrText);
			if (item != null)
			{
				((IMenuItemController)item).Activate();
				return;
			}
			var view = Find<Element>(nameOrText);
			if (view is Button button)
			{
				if (button.IsEnabled)
					((IButtonController)button).SendClicked();
				return;
			}
			if (view is View && Tap((View)view))
				return;
			foreach (var list in Views.OfType<ListView>())
			{
				var items = (list.ItemsSource ?? new object[0]).Cast<object>().ToList();
				var index = items.FindIndex(i => i.GetType().GetProperties().Any(p => p.PropertyType == typeof(string) && (string)p.GetValue(i) == nameOrText));
				if (index >= 0)
				{
					list.NotifyRowTapped(index, null);
					return;
				}
			}
			foreach (var table in Views.OfType<TableView>())
			{
				var cell = table.Root.SelectMany(section => section).FirstOrDefault(c => CellTexts(c).Contains(nameOrText));
				if (cell != null)
				{
					table.Model.RowSelected(cell);
					return;
				}
			}
			if (VisiblePage?.Parent is TabbedPage tabs && tabs.Children.FirstOrDefault(c => c.Title == nameOrText) is Page tab)
			{
				tabs.CurrentPage = tab;
				return;
			}
			throw new ArgumentException("Nothing to tap named '" + nameOrText + "' on " + VisiblePage?.Title);
		}

		static IEnumerable<string> CellTexts(Cell cell)
		{
			if (cell is TextCell text)
				return new[] { text.Text, text.Detail };
			return Visible((cell as ViewCell)?.View).OfType<Label>().Select(l => l.Text);
		}

		/// <summary>A tap lands on the top-most view with a tap gesture: an overlay laid over the view
		/// or one of its parents in a grid cell, else the view itself or a parent.</summary>
		static bool Tap(View view)
		{
			for (Element e = view; e is View v; e = e.Parent)
			{
				var overlay = (v.Parent as Grid)?.Children.SkipWhile(c => c != v).Skip(1).LastOrDefault(c => Grid.GetRow(c) == Grid.GetRow(v)
					&& Grid.GetColumn(c) == Grid.GetColumn(v) && c.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
				var target = overlay ?? v;
				var tap = target.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
				if (tap != null)
				{
					tap.SendTapped(target);
					return true;
				}
			}
			return false;
		}

		public static void Type(string nameOrPlaceholder, string text)
		{
			var entry = Find<Entry>(nameOrPlaceholder) ?? throw new ArgumentException("No entry '" + nameOrPlaceholder + "'");
			entry.Text = text;
		}

		public static void Pick(string nameOrTitle, string choice)
		{
			var picker = Views.OfType<Picker>().FirstOrDefault(p => p.IsEnabled && Matches(p, nameOrTitle))
				?? throw new ArgumentException("No picker '" + nameOrTitle + "' that can be picked");
			picker.SelectedIndex = picker.Items.IndexOf(choice);
		}

		/// <summary>The back key: it closes an open menu; else the page may consume it, else the navigation stack pops.</summary>
		public static void Back()
		{
			if (Root is MasterDetailPage master && master.IsPresented)
			{
				master.IsPresented = false;
				return;
			}
			var page = VisiblePage;
			if (!page.SendBackButtonPressed() && page.Navigation.NavigationStack.Count > 1)
				page.Navigation.PopAsync();
		}

		/// <summary>Follows a link to the address in the shown web view.</summary>
		public static void OpenLink(string url)
		{
			var view = Find<WebView>(nameof(WebView)) ?? throw new ArgumentException("No web view on " + VisiblePage?.Title);
			WebViewRenderer.Of(view).LoadUrl(url);
		}

		public static void OpenMenu()
		{
			((MasterDetailPage)Root).IsPresented = true;
		}

		/// <summary>The text a web view shows: no head, scripts, styles or elements hidden by display: none; no tags.</summary>
		static string HtmlText(string html)
		{
			html = Regex.Replace(html ?? "", @"<(head|script|style)\b.*?</\1>|<(\w+)[^>]*display:\s*none[^>]*>.*?</\2>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			return Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), @"\s+", " ").Trim();
		}

		/// <summary>What the shown page holds, one line each: texts, buttons, entries, pickers, web views' text, list rows,
		/// and views that describe themselves (charts, maps).</summary>
		public static IEnumerable<string> Describe()
		{
			yield return "[page] " + VisiblePage?.Title + "  toolbar: " + string.Join(" ", ToolbarItems.Select(t => "[" + t.Text + "]"));
			foreach (var e in Views)
			{
				if (e is Button b)
					yield return "  [" + b.Text + "]" + (b.IsEnabled ? "" : " (disabled)");
				else if (e is Label l && !string.IsNullOrEmpty(l.Text))
					yield return "  " + l.Text;
				else if (e is Entry en)
					yield return "  <" + en.Placeholder + "> " + en.Text;
				else if (e is Picker p)
					yield return "  {" + p.Title + "} " + (p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : "") + " of " + string.Join(", ", p.Items);
				else if (e is WebView w)
					yield return "  (web) " + (WebViewRenderer.Of(w)?.Url ?? (w.Source as UrlWebViewSource)?.Url ?? HtmlText((w.Source as HtmlWebViewSource)?.Html));
				else if (e is TableView table)
					foreach (var section in table.Root)
					{
						yield return "  " + section.Title;
						foreach (var cell in section)
							yield return "  - " + string.Join(" | ", CellTexts(cell).Where(t => !string.IsNullOrEmpty(t)));
					}
				else if (e is ListView list)
					foreach (var row in (list.ItemsSource ?? new object[0]).Cast<object>())
						yield return "  - " + string.Join(" | ", row.GetType().GetProperties().Where(pr => pr.PropertyType == typeof(string))
							.Select(pr => pr.GetValue(row) as string).Where(s => !string.IsNullOrEmpty(s)));
				else if (e is View && e.GetType().GetMethod(nameof(ToString), System.Type.EmptyTypes).DeclaringType != typeof(object))
					yield return "  " + e;
			}
		}
	}
}
