// Stand-in for Xamarin.Forms' Android web view renderer: the native web view's history, which
// grows as the element's source loads or the user follows a link (Touchscreen.OpenLink) and is
// stepped back by WebView.GoBack.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WebView), typeof(WebViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
	public class WebViewRenderer : IVisualElementRenderer, IWebViewDelegate
	{
		static readonly ConditionalWeakTable<WebView, WebViewRenderer> _renderers = new ConditionalWeakTable<WebView, WebViewRenderer>();
		readonly List<string> _history = new List<string>();

		public WebViewRenderer(Context context)
		{
		}

		public VisualElement Element { get; private set; }

		/// <summary>The address shown; null for HTML loaded without a base address.</summary>
		public string Url => _history.Count > 0 ? _history[_history.Count - 1] : null;

		internal static WebViewRenderer Of(WebView view) => _renderers.TryGetValue(view, out var renderer) ? renderer : null;

		public void SetElement(VisualElement element)
		{
			var view = (WebView)element;
			Element = view;
			_renderers.Add(view, this);
			view.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == WebView.SourceProperty.PropertyName)
					view.Source?.Load(this);
			};
			((IWebViewController)view).GoBackRequested += (s, e) =>
			{
				if (_history.Count > 1)
					_history.RemoveAt(_history.Count - 1);
			};
			view.Source?.Load(this);
		}

		public void LoadHtml(string html, string baseUrl) => _history.Add(baseUrl);

		public void LoadUrl(string url) => _history.Add(url);
	}
}
