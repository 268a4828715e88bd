/*
 * Shows the version history of one meter. The constructor stores an ID string, and each
 * OnAppearing parses it, loads the view model when needed, binds the item, fills header labels
 * from the last entry of Versions and lists the versions ordered by VersionNr descending. A
 * non-integer ID makes the page pop itself. Selecting a row or the Add toolbar item pushes
 * MeterVersionEditPage with a "version;meter" string, then clears IsDataLoaded so the next
 * appearance reloads. Exceptions from each handler go to AppGlobal.ErrorHandler.
 */
using Shared.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Shared
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MeterVersionsPage : ContentPage
	{
        /// <summary>
        /// Created on first access by the DefaultViewModel getter and reused afterwards, so
        /// IsDataLoaded keeps its value between appearances of this page.
        /// </summary>
        MeterViewModel _defaultViewModel;

        public MeterViewModel DefaultViewModel
        {
            get
            {
                if (_defaultViewModel == null)
                {
                    _defaultViewModel = new MeterViewModel();
                }
                return _defaultViewModel;
            }
        }
        /// <summary>
        /// Raw ID from the constructor, parsed in OnAppearing and in the Add handler; "42" parses
        /// to 42, while "" or "abc" fails the parse.
        /// </summary>
        private string _sUniqueID = "";
        public MeterVersionsPage(string sUniqueID)
		{
            _sUniqueID = sUniqueID;   
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                int iUniqueID = 0;
                if (int.TryParse(_sUniqueID, out iUniqueID))
                {
                    lblMeterVersions.Text = VELROREN.mdlFunctions.Literal("Meter versions", "lblMeterVersions.Text", "", null);
                    lblInstallTime.Text = VELROREN.mdlFunctions.Literal("Install time", "lblInstallTime.Text", "", null);
                    lblZaehlervers_Nr.Text = VELROREN.mdlFunctions.Literal("Version", "lblVersionNr_Short.Text", "", null);
                    lblStartQuantity_List.Text = VELROREN.mdlFunctions.Literal("Start quantity", "lblStartQuantity.Text", "", null);
                    lblMeterNr_List.Text = VELROREN.mdlFunctions.Literal("Meter no.", "lblMeterNr.Text", "", null);

                    // Index 0 relies on the Add item being the first toolbar item of the page.
                    this.ToolbarItems[0].Text = VELROREN.mdlFunctions.Literal("Add", "abbAddMeterVersion.Label", "", null);

                    // LoadData runs on the first appearance and again only after one of the
                    // navigation handlers has cleared the flag.
                    if (!DefaultViewModel.IsDataLoaded)
                    {
                        await DefaultViewModel.LoadData(iUniqueID);
                    }

                    BindingContext = DefaultViewModel.Item;
                    Title = DefaultViewModel.Item.Title;
                    // Last() throws when Versions is null or empty; the empty catch swallows that,
                    // leaving these two labels as they were.
                    try
                    {
                        lblStartQuantity.Text = VELROREN.mdlFunctions.Literal("Start quantity", "lblStartQuantity.Text", "", null) + ": " + DefaultViewModel.Versions.Last().StartQuantity.ToString();
                        // With no meter number on the last version the label is hidden; otherwise
                        // it reads the label text, a space and the number.
                        if (String.IsNullOrEmpty(DefaultViewModel.Versions.Last().MeterNr))
                        {
                            lblMeterNr.IsVisible = false;
                        }
                        else
                        {
                            lblMeterNr.Text = VELROREN.mdlFunctions.Literal("Meter no.", "lblMeterNr.Text", "", null) + " " + DefaultViewModel.Versions.Last().MeterNr;
                            lblMeterNr.IsVisible = true;
                        }
                    }
                    catch { }

                    // The null/empty check runs only after the header block because that block
                    // relies on its own catch. Returning here leaves ItemsSource unset and hides
                    // both the column header grid and the list; a reload with versions shows them.
                    if (DefaultViewModel.Versions == null || DefaultViewModel.Versions.Count == 0)
                    {
                        grdMeterVersions.IsVisible = false;
                        lstMeterVersions.IsVisible = false;
                        return;
                    }
                    grdMeterVersions.IsVisible = true;
                    lstMeterVersions.IsVisible = true;
                    // Versions 1, 2 and 3 are shown as 3, 2, 1.
                    lstMeterVersions.ItemsSource = DefaultViewModel.Versions.OrderByDescending(r => r.VersionNr);
                }
                else
                {
                    // Reached only when the stored ID is not an integer.
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex, "", true, true, "");
            }
        }

        async void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            try
            {
                // Path and title are joined into one "ImagePath;Title" string for the image page.
                string sImageDetailPath = DefaultViewModel.Item.ImagePath + ";" + DefaultViewModel.Item.Title;
                await Navigation.PushAsync(new VELROREN.ImageViewPage(sImageDetailPath));
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex, "", true, true, "");
            }
        }

        async void lstMeterVersions_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem != null)
                {
                    VersionItemViewModel selectedItemViewModel = (VersionItemViewModel)e.SelectedItem;
                    // VersionNr 3 and Meter_Id 42 give "3;42".
                    string sIDs = selectedItemViewModel.VersionNr.ToString() + ";" + selectedItemViewModel.Meter_Id.ToString();
                    await Navigation.PushAsync(new MeterVersionEditPage(sIDs));
                    // Clearing the selection lets the same row be chosen again; it also re-raises
                    // this event with a null item, which the check above ignores.
                    lstMeterVersions.SelectedItem = null;
                    // Cleared after the push so that returning to this page runs LoadData again
                    // and shows any edits.
                    DefaultViewModel.IsDataLoaded = false;
                }
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex, "", true, true, "");
            }
        }

        private async void abbAddMeterVersion_Click(object sender, EventArgs e)
        {
            try
            {
                int iUniqueID = 0;
                if (int.TryParse(_sUniqueID, out iUniqueID))
                {
                    // Uses 0 as the version part with this page's ID, e.g. "0;42", in the same
                    // format as row selection; an unparsable ID does nothing.
                    await Navigation.PushAsync(new MeterVersionEditPage("0;" + iUniqueID.ToString()));
                    DefaultViewModel.IsDataLoaded = false;
                }
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex, "", true, true, "");
            }
        }
    }
}
