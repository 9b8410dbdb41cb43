/*
 * Login screen whose Email and Password properties are bound to its own XAML fields; a sign-in tap
 * sends them with the device id to the login API and, on success, hands the activation key to the
 * root page through a Login message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelbeTra.WebService;

namespace TelbeTra
{
	public class LoginPage : ContentPage
	{
		private string _Email = null;
		private string _Password = null;
		private Label ErrorText;
		private Button SignInButton;
		private ContentView LoadingView;

        public LoginPage()
        {
			InitializeComponent();
			Title = "Login";
            BindingContext = this;

        }

        private void InitializeComponent()
        {
			this.LoadFromXaml(typeof(LoginPage));
			ErrorText = this.FindByName<Label>("ErrorText");
			SignInButton = this.FindByName<Button>("SignInButton");
			LoadingView = this.FindByName<ContentView>("LoadingView");
        }

		public string Email {
			get {
				return _Email;
            }
			set
			{
                // Equal values return early, so no PropertyChanged is raised for unchanged input.
                if (_Email == value)
                {
                    return;
                }

                _Email = value;
                OnPropertyChanged("Email");
			}
		}

        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if (_Password == value)
                {
                    return;
                }

                _Password = value;
                OnPropertyChanged("Password");
            }
        }

        public void OnLoginClicked(object sender, EventArgs args) {

			string deviceId = DependencyService.Get<IDeviceId>().GetDeviceId();

            RestServiceResponse<LoginResponseModel> request = Api.Login(Email, Password, deviceId);
         
			// The loading view stays up on success because the Login handler replaces the page;
			// only failure hides it and shows the error. Both callbacks switch to the main thread
			// before touching the UI.
			LoadingView.IsVisible = true;
			ErrorText.IsVisible = false;
			
            request
				.Success((data) => {
					
					Device.BeginInvokeOnMainThread(() => {
                        MessagingCenter.Send<LoginMessage>(new LoginMessage() { ActivationKey = data.ActivationKey }, "Login");
                    });
                   
				})
				.Fail((e) => {

					Device.BeginInvokeOnMainThread(() => {

                        LoadingView.IsVisible = false;
                        ErrorText.IsVisible = true;
                    });

				});			
        }

		public void OnNoAccountClicked(object sender, EventArgs args) {
			// Register is requested without setting ClearStack, so whether it is pushed or
			// replaces the stack follows that message's default.
			MessagingCenter.Send<ChangeViewMessage>(new ChangeViewMessage {View = NameView.Register }, "ChangeView");
        }
    }
}
