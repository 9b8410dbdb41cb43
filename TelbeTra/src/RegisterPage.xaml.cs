/*
 * Shows a registration form bound to its own properties. Pressing register sends the entered
 * names, email and password, plus the device id, to the web API and shows a loading view. On
 * success it sends a Login message carrying the returned activation key. On failure it hides the
 * loading view and shows the error message. Both outcomes run on the main thread.
 */
using System;
using System.IO.IsolatedStorage;
using TelbeTra.WebService;

using Xamarin.Forms;

namespace TelbeTra
{
	public partial class RegisterPage : ContentPage
	{
		string _FirstName;
		string _LastName;
		string _Email;
		string _Password;

		public string FirstName {
			get { return _FirstName; }
			set {
				// Setting a value equal to the current one raises no PropertyChanged notification.
				if (_FirstName == value)
					return;
				_FirstName = value;
				OnPropertyChanged ("FirstName");
			}
		}

		public string LastName {
			get { return _LastName; }
			set {
				if (_LastName == value)
					return;
				_LastName = value;
				OnPropertyChanged ("LastName");
			}
		}

		public string Email {
			get { return _Email; }
			set {
				if (_Email == value)
					return;
				_Email = value;
				OnPropertyChanged ("Email");
			}
		}

		public string Password {
			get { return _Password; }
			set {
				if (_Password == value)
					return;
				_Password = value;
				OnPropertyChanged ("Password");
			}
		}

		public RegisterPage ()
		{
			InitializeComponent ();

			Title = "Register";
			// Binds the XAML fields directly to this page's properties.
			BindingContext = this;
		}

		public void OnRegisterClicked(object sender, EventArgs args)
		{
			var deviceId = DependencyService.Get<IDeviceId> ().GetDeviceId ();
			var resp = Api.Register (this.FirstName, this.LastName, this.Email, this.Password, deviceId);
			LoadingView.IsVisible = true;
			ErrorText.IsVisible = false;

			resp.Success ((RegisterResponseModel data) => {
				// The response callbacks change the UI or navigate, so they are marshalled onto
				// the main thread.
				Device.BeginInvokeOnMainThread(() => {
					MessagingCenter.Send (new LoginMessage(){ActivationKey=data.ActivationKey}, "Login");
				});
			}).Fail((FailResponseWrapper e) => {		
				Device.BeginInvokeOnMainThread(() => {
					LoadingView.IsVisible = false;
					ErrorText.IsVisible = true;
					ErrorText.Text = e.ErrorMessage;
				});
			});
		}
	}
}
