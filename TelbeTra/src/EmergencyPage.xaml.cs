/*
 * Shows three emergency reference pages as tabs, each a WebView filled with HTML read through the
 * IReader service. The pan-pan and mayday pages pass through UpdateSource, which fills
 * placeholders with the yacht's name, MMSI and call sign from the first SystemModel row and, when
 * a last location is known, its position; the alphabet page is shown as read. The WebViews come
 * from the XAML, so InitializeComponent must run before any Load method.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.RegularExpressions;
using System.Linq;

namespace TelbeTra
{
	using SQLite = global::SQLite.SQLiteConnection;
	public class EmergencyPage : TabbedPage
	{
		private WebView MaydayBrowser;
		private WebView PanpanBrowser;
		private WebView AlphabetBrowser;

		public EmergencyPage()
        {
			InitializeComponent();
			Title = "Emergency";
			LoadPanPan();
			LoadMayday();
			LoadAlphabet();
        }

        private void InitializeComponent()
        {
			this.LoadFromXaml(typeof(EmergencyPage));
			MaydayBrowser = this.FindByName<WebView>("MaydayBrowser");
			PanpanBrowser = this.FindByName<WebView>("PanpanBrowser");
			AlphabetBrowser = this.FindByName<WebView>("AlphabetBrowser");
        }

        protected override void OnAppearing()
        {
			// Tells listeners that the Emergency menu entry is current, each time the page appears
			// and not only when it is first built.
			MessagingCenter.Send<MenuChangeMessage>(new MenuChangeMessage() { Menu = MenuType.Emergency }, "MenuChange");
	
			base.OnAppearing();
        }

		public void LoadPanPan() {
			string source = DependencyService.Get<IReader>().ReadText("panpan.html");
			var s = new HtmlWebViewSource();
			source = UpdateSource(source);
			s.Html = source;
			PanpanBrowser.Source = s;
		}

		public void LoadMayday()
		{
			string source = DependencyService.Get<IReader>().ReadText("mayday.html");
			var s = new HtmlWebViewSource();
			source = UpdateSource(source);
			s.Html = source;
			MaydayBrowser.Source = s;
		}

		public void LoadAlphabet()
		{
			string source = DependencyService.Get<IReader>().ReadText("alphabet.html");
			var s = new HtmlWebViewSource();
			s.Html = source;
			AlphabetBrowser.Source = s;
		}

		/// <summary>
		/// Returns the HTML unchanged when there is no SystemModel row or it has no activation key,
		/// so after logout the placeholders stay as written. Values missing from the row become
		/// bracketed labels such as "(YachtName)" rather than empty text.
		/// </summary>
		private string UpdateSource(string source)
        {
			SQLite db = DbUtil.GetDb();
			Model.SystemModel system = db.Table<Model.SystemModel>().FirstOrDefault();

			if (system == null || string.IsNullOrEmpty(system.ActivationKey)) {
				return source;
			}

			string yachtName = system.YachtName;
			string yachtMmsi = system.Mmsi;
			string yachtCallSign = system.CallSign;

			if (!string.IsNullOrEmpty(yachtCallSign))
			{
				// Upper-casing first lets lower-case letters map too; after it, any character
				// outside A–Z and 0–9 is kept as itself, so "K-7" reads "Kilo - Seven (K-7)".
				yachtCallSign = yachtCallSign.ToUpper();
				String[] charsToAlphabetKeyword = {
					"Alpha",
					"Bravo",
					"Charlie",
					"Delta",
					"Echo",
					"Foxtrot",
					"Golf",
					"Hotel",
					"India",
					"Juliet",
					"Kilo",
					"Lima",
					"Mike",
					"November",
					"Oscar",
					"Papa",
					"Quebec",
					"Romeo",
					"Sierra",
					"Tango",
					"Uniform",
					"Victor",
					"Whiskey",
					"X-Ray",
					"Yankee",
					"Zulu"
				};

				String[] numbersToAlphabetKeyword = {
					"Zero",
					"One",
					"Two",
					"Three",
					"Four",
					"Five",
					"Six",
					"Seven",
					"Eight",
					"Nine"
				};

				// Holds one word per character of the call sign, later joined with single spaces.
				List<string> alphabetKeywords = new List<string>();
				for (int i = 0; i < yachtCallSign.Length; i++)
				{
					char c = yachtCallSign[i];

					if (c >= 'A' && c <= 'Z')
					{
						// 'A' maps to index 0 ("Alpha") and 'Z' to 25 ("Zulu").
						int key = c - 'A';
						string val = charsToAlphabetKeyword[key];
						alphabetKeywords.Add(val);
					}
					else if (c >= '0' && c <= '9')
					{
						// Digits map to 0..9; e.g. "AB1" reads "Alpha Bravo One (AB1)".
						int key = c - '0';
						string val = numbersToAlphabetKeyword[key];
						alphabetKeywords.Add(val);
					}
					else alphabetKeywords.Add(c.ToString());

				}

				string alphabetKeywordsString = string.Join(" ", alphabetKeywords);
				yachtCallSign = alphabetKeywordsString + " (" + yachtCallSign + ")";
			}

			yachtName = !string.IsNullOrEmpty(yachtName) ? yachtName : "(YachtName)";
			yachtMmsi = !string.IsNullOrEmpty(yachtMmsi) ? yachtMmsi : "(Yacht MMSI)";
			yachtCallSign = !string.IsNullOrEmpty(yachtCallSign) ? yachtCallSign : "(Yacht CallSign)";


			GeoLocation prevLocation = DependencyService.Get<IGeoLocator>().GetLastLocation();

			// Matching ignores case; a '$' in a stored value is doubled, so the replacement shows it
			// as typed.
			source = Regex.Replace(source, @"\$YACHT_NAME", yachtName.Replace("$", "$$"), RegexOptions.IgnoreCase);
			source = Regex.Replace(source, @"\$YACHT_MMSI", yachtMmsi.Replace("$", "$$"), RegexOptions.IgnoreCase);
			source = Regex.Replace(source, @"\$YACHT_CALL_SIGN_LETTERS", yachtCallSign.Replace("$", "$$"), RegexOptions.IgnoreCase);

			// With a known last location, every "display: none;" in the HTML becomes "display:
			// list-item;", unhiding those elements, and the coordinates are filled in; without
			// one, the position placeholders stay in text that remains hidden.
			if (prevLocation != null)
			{
				source = Regex.Replace(source, @"display\: none\;", "display: list-item;", RegexOptions.IgnoreCase);

				source = Regex.Replace(source, @"\$YACHT_POS_LATITUDE", prevLocation.Latitude.ToString(), RegexOptions.IgnoreCase);
				source = Regex.Replace(source, @"\$YACHT_POS_LONGITUDE", prevLocation.Longitude.ToString(), RegexOptions.IgnoreCase);
			}

			return source;
		}
	}	
   }
