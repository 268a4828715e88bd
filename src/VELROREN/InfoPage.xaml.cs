/*
 * Builds the app's About page. The constructor fills labels with localized texts from
 * mdlFunctions.Literal, each call given a fallback and a key, and attaches tap recognizers that
 * open web pages or a mail link. Each size allocation calls SetUI, which moves three elements of
 * grdInfo between a stacked single-column layout when the page is taller than wide and a second
 * column otherwise. _bIsLandscape records the applied layout, so the grid is only rearranged when
 * the orientation flips.
 */
using System;


namespace VELROREN
{
	public partial class InfoPage
	{
	
		/// <summary>
		/// Starts false, so the first portrait size changes nothing and the first landscape size
		/// rearranges the grid.
		/// </summary>
		bool _bIsLandscape;

		public InfoPage() 
		{
			InitializeComponent();

			try
			{
				// init the UI Texts
				this.Title = mdlFunctions.Literal("About App", "SYS_pivotItemInfo.Header");
				lblAppName.Text = mdlFunctions.Literal(AppGlobal.Name(), "SYS__AppTitle.Text");
				lblAppVersion.Text = mdlFunctions.Literal("Version", "SYS_LitVersion") + " " + AppGlobal.Version();
				lblPackageDescription.Text = mdlFunctions.Literal("", "SYS__PackageDescription");
				lblAppDescriptionExtended.Text = mdlFunctions.Literal("", "SYS__LitAppDescriptionExtended");
				btnAppReview.Text = mdlFunctions.Literal("Rate this app", "SYS_cmdAppReview.Text");
				hlbAppPrivacyURL.Text = mdlFunctions.Literal("Datenschutzrichtlinie", "SYS_LitPrivacyPolicy");
			
				// Add a URL openning gesture recognizer to the labels
				Xamarin.Forms.TapGestureRecognizer _oPrivacypolicyTap = new Xamarin.Forms.TapGestureRecognizer();
				// A lowercase match on "de" picks the German privacy page, and any other language
				// picks the English one. The web link is the same in both branches.
				if (Data.MainDataSource.Language.ToLower()== "de")
				{
					_oPrivacypolicyTap.Tapped += (s, e) => {
						Xamarin.Forms.Device.OpenUri(new Uri("https://www.meterapps.example/datenschutzrichtlinie-apps"));
					};
					hlbAppPrivacyURL.GestureRecognizers.Add(_oPrivacypolicyTap);
				
					var _oWebTap = new Xamarin.Forms.TapGestureRecognizer();
					_oWebTap.Tapped += (s, e) => {
						Xamarin.Forms.Device.OpenUri(new Uri("https://www.meterapps.example/"));
					};
					hlbAppWebURL.GestureRecognizers.Add(_oWebTap);
				}
				else
				{
					_oPrivacypolicyTap.Tapped += (s, e) => {
						Xamarin.Forms.Device.OpenUri(new Uri("https://www.meterapps.example/privacy-policy-apps-EN"));
					};
					hlbAppPrivacyURL.GestureRecognizers.Add(_oPrivacypolicyTap);
				
					var _oWebTap = new Xamarin.Forms.TapGestureRecognizer();
					_oWebTap.Tapped += (s, e) => {
						Xamarin.Forms.Device.OpenUri(new Uri("https://www.meterapps.example/"));
					};
					hlbAppWebURL.GestureRecognizers.Add(_oWebTap);
				}

				// Opens whatever text the tapped label shows, so that text must parse as a URI,
				// such as a mailto address.
				var _oMailTap = new Xamarin.Forms.TapGestureRecognizer();
				_oMailTap.Tapped += (s, e) => {
					Xamarin.Forms.Device.OpenUri(new Uri(((Xamarin.Forms.Label)s).Text));
				};
				hlbAppMailTo.GestureRecognizers.Add(_oMailTap);
			}
			catch (Exception ex)
			{				
				// Steps after the failing one are skipped, so later labels or recognizers may stay
				// unset.
				AppGlobal.ErrorHandler(ex); 			
			}		
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			SetUI();
		}

		void SetUI()
		{
			// Set the aktual UI
			try
			{
				// Equal width and height counts as landscape. For example, 800x480 moves the three
				// elements into column 1 with row spans 3, 3 and 6.
				if (this.Width < this.Height)
				{
					if (_bIsLandscape)
					{
						_bIsLandscape = false;
					
						Xamarin.Forms.Grid.SetRow(lblPackageDescription, 7);
						Xamarin.Forms.Grid.SetColumn(lblPackageDescription, 0);
						Xamarin.Forms.Grid.SetRowSpan(lblPackageDescription, 1);

						Xamarin.Forms.Grid.SetRow(hlbAppPrivacyURL, 8);
						Xamarin.Forms.Grid.SetColumn(hlbAppPrivacyURL, 0);
						Xamarin.Forms.Grid.SetRowSpan(hlbAppPrivacyURL, 1);

						Xamarin.Forms.Grid.SetRow(scrAppDescriptionExtended, 9);
						Xamarin.Forms.Grid.SetColumn(scrAppDescriptionExtended, 0);
						Xamarin.Forms.Grid.SetRowSpan(scrAppDescriptionExtended, 1);

					 	// Auto lets column 1 shrink to its content once portrait empties it, while
					 	// Star gives it a share of the width in landscape.
					 	grdInfo.ColumnDefinitions[1].Width = Xamarin.Forms.GridLength.Auto;
					}
				}
				else
				{
					if (!_bIsLandscape)
					{
						_bIsLandscape = true;

						Xamarin.Forms.Grid.SetRow(lblPackageDescription, 0);
						Xamarin.Forms.Grid.SetColumn(lblPackageDescription, 1);
						Xamarin.Forms.Grid.SetRowSpan(lblPackageDescription, 3);
										
						Xamarin.Forms.Grid.SetRow(hlbAppPrivacyURL, 2);
						Xamarin.Forms.Grid.SetColumn(hlbAppPrivacyURL, 1);
						Xamarin.Forms.Grid.SetRowSpan(hlbAppPrivacyURL, 3);
					
						Xamarin.Forms.Grid.SetRow(scrAppDescriptionExtended, 4);
						Xamarin.Forms.Grid.SetColumn(scrAppDescriptionExtended, 1);
						Xamarin.Forms.Grid.SetRowSpan(scrAppDescriptionExtended, 6);

						grdInfo.ColumnDefinitions[1].Width = Xamarin.Forms.GridLength.Star;
					}
				}
			}
			catch
			{
			
			}
		}
	}
}
