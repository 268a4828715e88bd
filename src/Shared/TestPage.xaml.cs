/*
 * A test screen: when it appears, it restores saved log text, loads test data through
 * MainViewModel and shows that data under the app's name and version. Its buttons write a
 * confirmed log entry or open the meter readings and group edit pages. The log text is saved under
 * "ExampleLogText" after each logged entry, so OnAppearing brings it back on the next visit.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Shared.ViewModels;
using System.IO;
using VELROREN;
using VELROREN.Data;

namespace Shared
{
	public partial class TestPage : ContentPage
	{
		public TestPage()
		{
			InitializeComponent();
		}


		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Falls back to the text already in the box when nothing has been saved under this
			// key.
			txtLog.Text = AppGlobal.getLocalSetting("ExampleLogText", txtLog.Text).ToString();

            MainViewModel vm = new MainViewModel();
            string sResult = await vm.LoadData_TEST();

            // A result that is empty or only whitespace is replaced by a default greeting.
            if (string.IsNullOrEmpty(sResult.Trim()))
            {
                sResult = "Welcome to Xamarin Forms!";
            }

            // Builds the name, a space, the version, two line breaks and then the loaded text, for
            // example "App 1.0", a blank line, then the data.
            sResult = AppGlobal.Name() + " " + AppGlobal.Version() + Constants.vbCrLf + Constants.vbCrLf + sResult;

            lblTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

            lblTitle.Text = sResult;
            imgTitle.Source = VELROREN.Data.MainDataSource.DefaultImagePath;
            this.Title = AppGlobal.Name();

        }




        async void OnLogButtonClick(object sender, System.EventArgs e)
        {
            // Only the first button (index 0, "YES") goes on to log; the typed text is passed
            // along with the message key.
            if (await mdlFunctions.MsgBox("Log Button pressed", "Testnachricht",
                                            new List<string>() { "YES", "NO" }, "SYS_MsgAskForDeleteSomething", "",
                                            -1, -1, this, new string[] { txtLog.Text }) == 0)   // (0 = 1st button)
            {

                await AppGlobal.LogError(txtLog.Text);
                AppGlobal.setLocalSetting("ExampleLogText", txtLog.Text);

                // Reads the whole log file back from the local folder, so the label shows what
                // LogError has written.
                lblLogContent.Text = System.IO.File.ReadAllText(System.IO.Path.Combine(AppGlobal.localFolder.FullName, AppGlobal.logfileName));

            }
        }

        async void OnShowDetailPageButtonClick(object sender, System.EventArgs e)
        {
            // Always opens the readings for the fixed identifier "4".
            string sUniqueID = "4";

            await Navigation.PushAsync(new MeterReadingsPage(sUniqueID));
        }
        async void OnShowGroupEditPageButtonClick(object sender, System.EventArgs e)
        {
            // The group identifier is used exactly as typed.
            string sUniqueID = txtGroupID.Text;

            await Navigation.PushAsync(new MeterGroupEditPage(sUniqueID));

        }
        void OnShowTreeViewPageButtonClick(object sender, System.EventArgs e)
        {

        }


    }
}
