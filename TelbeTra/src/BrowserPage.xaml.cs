/*
 * Page that shows a web view bound to its own Url property. SetData supplies the URL, title and
 * menu type from a BrowserData object. The page announces that menu type through MessagingCenter
 * under the key "MenuChange", both when data is set and on each later appearance.
 */
using Xamarin.Forms;


namespace TelbeTra
{
	public partial class BrowserPage : ContentPage, IViewData
	{

		private string _Url;
		public string Url
		{
			get
			{
				return _Url;
			}
			set
			{
				// An unchanged URL returns early, so no PropertyChanged is raised and the binding
				// does not reload.
				if (_Url == value)
					return;
				_Url = value;
				OnPropertyChanged("Url");
			}
		}


		protected BrowserData _data { get; set; }

		public BrowserPage()
		{
			InitializeComponent();
			BindingContext = this;
		}

		protected override void OnAppearing()
		{
			if (_data != null)
			{
				MessagingCenter.Send<MenuChangeMessage>(new MenuChangeMessage()
				{
					Menu = _data.MenuType
				}
				, "MenuChange");
			}
			base.OnAppearing();
		}

		protected override bool OnBackButtonPressed()
		{
			// Back navigates inside Browser instead of leaving the page, because returning true
			// marks the press as handled.
			Browser.GoBack();

			return true;
		}

		public void SetData(object data)
		{
			// Data of any other type is ignored, which leaves the URL, title and stored data as
			// they were.
			if (data is BrowserData)
			{
				var browserData = (BrowserData)data;
				Url = browserData.Url;
				Title = browserData.Name;

				MessagingCenter.Send<MenuChangeMessage>(new MenuChangeMessage()
				{
					Menu = browserData.MenuType
				}
				, "MenuChange");
				_data = browserData;
			}
		}
	}

	public class BrowserData
	{
		public string Name { get; set; }
		public string Url { get; set; }
		public MenuType MenuType { get; set; }
	}
}
