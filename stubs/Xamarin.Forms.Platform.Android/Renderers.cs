// Stand-in for Xamarin.Forms' Android renderer types: the export attribute, the renderer
// interface, ElementChangedEventArgs and the ViewRenderer base.
using System;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public interface IVisualElementRenderer : IRegisterable
	{
		VisualElement Element { get; }
		void SetElement(VisualElement element);
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer
		where TView : View where TNativeView : global::Android.Views.View
	{
		protected ViewRenderer(Context context)
		{
			Context = context;
		}

		protected Context Context { get; }
		public TView Element { get; private set; }
		public TNativeView Control { get; private set; }
		VisualElement IVisualElementRenderer.Element => Element;

		public void SetElement(VisualElement element)
		{
			var oldElement = Element;
			Element = (TView)element;
			OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
		}

		/// <summary>
		/// Only stores the control; the Xamarin.Forms renderer also adds it to its own view group.
		/// </summary>
		protected void SetNativeControl(TNativeView control)
		{
			Control = control;
		}
	}
}
