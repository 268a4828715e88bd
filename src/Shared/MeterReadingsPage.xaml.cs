using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Android.Widget;
using Xamarin.Essentials;
using Xamarin.Forms;
using Shared.ViewModels;
using VELROREN;


namespace Shared {
    
    
    public partial class MeterReadingsPage : global::Xamarin.Forms.ContentPage {
        /// <summary>
        /// Set when the image page is pushed and cleared in OnAppearing, so repeated taps open at
        /// most one image page.
        /// </summary>
        bool _bShowImageLocked = false;
        MeterViewModel _defaultViewModel;
        /// <summary>
        /// Created on first use, so every handler shares one view model for this page.
        /// </summary>
        public MeterViewModel DefaultViewModel => _defaultViewModel ?? (_defaultViewModel = new MeterViewModel());
        /// <summary>
        /// Holds the meter id as text. Handlers only act after it parses as an int, and OnAppearing
        /// leaves the page if it does not.
        /// </summary>
        string _sUniqueID = "";

        public MeterReadingsPage(string sUniqueID)
        {
	        // Any failure here is swallowed, so captions after the failing line keep whatever text
	        // they already had.
	        try 
	        {
				_sUniqueID = sUniqueID;
	        	InitializeComponent();

				lblMeterReadings.Text			= mdlFunctions.Literal("? Readings", "lblMeterReadings.Text");
				lblReadingTime.Text				= mdlFunctions.Literal("? Reading time", "lblReadingTime.Text");
				lblZaehlervers_Nr.Text			= mdlFunctions.Literal("? Version", "lblVersionNr.Text");
				lblMeterQuantity.Text			= mdlFunctions.Literal("? Quantity", "lblMeterQuantity_Short.Text");
				lblConsumption.Text				= mdlFunctions.Literal("? Consumption", "lblConsumption_Short.Text");

				abbAddMeterReading.Text 		= mdlFunctions.Literal("Add", "abbAddMeterReading.Label");
				abbEdit.Text 					= mdlFunctions.Literal("Edit", "SYS_abbEdit.Label");
				abbDelete.Text 					= mdlFunctions.Literal("Delete", "SYS_abbDelete.Label");
				abbReports.Text 				= mdlFunctions.Literal("Reports", "abbReports.Label");
				mnuMeterReplacement.Text		= mdlFunctions.Literal("Meter replacement", "abbMeterReplacement.Label");
				mnuSettings.Text 				= mdlFunctions.Literal("Settings", "SYS_abbSettings.Label");
				mnuImportReadings.Text			= mdlFunctions.Literal("Import readings", "abbImportReadings.Label");

				// The More entry is taken off the toolbar whenever it is present.
				if (
					ToolbarItems.Contains(mnuMore)
				){
					ToolbarItems.Remove(mnuMore);
				}
	        }
	        catch
	        {
	        }
        }

        protected override async void OnAppearing()
        {
	        try 
	        {
				_bShowImageLocked = false;
	        }
	        catch
	        {
	        }
            base.OnAppearing();
	        try 
	        {
				int iID = 0;
				if (
					int.TryParse(_sUniqueID, out iID)
				){
	                // The handlers that push other pages clear IsDataLoaded, so the data is
	                // reloaded when this page shows again.
	                if (!DefaultViewModel.IsDataLoaded){
						await DefaultViewModel.LoadData(iID);
					}
	                BindingContext = DefaultViewModel.Item;
					Title = DefaultViewModel.Item.Title;

					try 
					{
						// With no versions, Last() throws and the inner catch leaves both labels
						// as they were.
						lblStartQuantity.Text = mdlFunctions.Literal("Start quantity", "lblStartQuantity.Text") + ": " + DefaultViewModel.Versions.Last().StartQuantity.ToString(); 
						if (
							string.IsNullOrEmpty(DefaultViewModel.Versions.Last().MeterNr)
						){
							lblMeterNr.IsVisible = false;
						}
						else 
						{
							lblMeterNr.Text = mdlFunctions.Literal("Meter no.", "lblMeterNr.Text") + " " + DefaultViewModel.Versions.Last().MeterNr;
							lblMeterNr.IsVisible = true;
						}
					}
					catch
					{
					}

					//Readings
					if (
						DefaultViewModel.Readings == null
						||
						DefaultViewModel.Readings.Count == 0
					){
						grdMeterReadings.IsVisible	= false;
						lstMeterReadings.IsVisible	= false;
					}
					else 
					{
						// Newest readings are listed first.
						lstMeterReadings.ItemsSource 	= DefaultViewModel.Readings.OrderByDescending(r=>r.ReadingTime);
						grdMeterReadings.IsVisible 		= true;
						lstMeterReadings.IsVisible 		= true;
					}
				}
				else 
				{
					await Navigation.PopAsync();
				}
	        }
	        catch (Exception ex)
	        {
				AppGlobal.ErrorHandler(ex);
	        }
		}

		#region EVENTS

		async void OnTapGestureRecognizerTapped(object sender, EventArgs args)
		{
			try 
			{
				if (
					_bShowImageLocked
				){return;}
				// The lock is set before the push, so a second tap during navigation is ignored.
				_bShowImageLocked = true;
				// The image path and title travel as one string joined by ';'.
				string sImagePath = DefaultViewModel.Item.ImagePath + ";" + DefaultViewModel.Item.Title;
	            await Navigation.PushAsync(new ImageViewPage(sImagePath));
			}
	        catch (Exception ex)
	        {
				_bShowImageLocked = false;
				AppGlobal.ErrorHandler(ex);
	        }
        }

		async void lstMeterReadings_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try 
			{
				if (
					e.SelectedItem != null
				){
					ReadingItemViewModel thisReading = (ReadingItemViewModel)e.SelectedItem;
					// The edit page receives "reading id;meter id".
					string sID = thisReading.MeterReading_Id.ToString() + ";" + thisReading.Meter_Id.ToString();
					await Navigation.PushAsync(new MeterReadingEditPage(sID));
					// Clearing the selection raises ItemSelected again with null, which the null
					// check above skips, and lets the same row be tapped again.
					lstMeterReadings.SelectedItem = null;
					DefaultViewModel.IsDataLoaded = false;
				}
			}
	        catch (Exception ex)
	        {
				AppGlobal.ErrorHandler(ex);
	        }
		}

		async void abbAddMeterReading_Click(object sender, EventArgs e)
        {
			try 
			{
				int iMeter_ID = 0;
				if (
					int.TryParse(_sUniqueID, out iMeter_ID)
				){
					if (
						App.IsTrial
					){
						// In the trial, the counter check caps readings at 10 and stops here when
						// it fails.
						if (
							!await App.CheckTrialCounter("iReadingsCnt", 10)
						){return;}
					}
					// A reading id of 0 opens the edit page for a new reading of this meter.
					await Navigation.PushAsync(new MeterReadingEditPage("0;" + iMeter_ID.ToString()));
					DefaultViewModel.IsDataLoaded = false;
				}
			}
	        catch (Exception ex)
	        {
				AppGlobal.ErrorHandler(ex);
	        }
        }

		async void abbEdit_Click(object sender, EventArgs e)
        {
			try 
			{
				await Navigation.PushAsync(new MeterMasterEditPage(_sUniqueID));
				DefaultViewModel.IsDataLoaded = false;
			}
	        catch (Exception ex)
	        {
				AppGlobal.ErrorHandler(ex);
	        }
        }

		async void abbDelete_Click(object sender, EventArgs e)
        {
			try 
			{
				int iUniqueID = 0;
				if (
					int.TryParse(_sUniqueID, out iUniqueID)
				){
					ToolbarItem thisItem = (ToolbarItem)sender;
					List<string> oQuestions = new List<string>() {"YES", "NO"};
					// Only a result of 0 deletes; the options list puts YES first.
					if (
						await mdlFunctions.MsgBox("Do you really want to delete meter '(&01)'?", thisItem.Text, oQuestions, "SYS_MsgAskForDeleteSomething", "", -1, -1, this, new string[]{DefaultViewModel.Item.Title}) == 0
					){
						await App.ViewModel.DeleteMeterMasterAsync(DefaultViewModel.Item);
						await Navigation.PopAsync();
					}
				}
			}
	        catch (Exception ex)
	        {
				AppGlobal.ErrorHandler(ex);
	        }
        }

		async void abbReports_Click(object sender, EventArgs e)
        {
			try 
			{
				await Navigation.PushAsync(new MeterReadingChartPage(_sUniqueID));
			}
	        catch (Exception ex)
	        {
				AppGlobal.ErrorHandler(ex);
	        }
        }

		async void mnuMeterReplacement_Click(object sender, EventArgs e)
        {
			try 
			{
				await Navigation.PushAsync(new MeterVersionsPage(_sUniqueID));
				DefaultViewModel.IsDataLoaded = false;
			}
	        catch (Exception ex)
	        {
				AppGlobal.ErrorHandler(ex);
	        }
        }

		async void mnuImportReadings_Click(object sender, EventArgs e)
		{
			try 
			{
				int iID = 0;
				if (int.TryParse(_sUniqueID, out iID)){
					var oFile = await FilePicker.PickAsync();
					if (
						oFile != null
					){
						// A new collection replaces the previous import, so lines from an earlier
						// file never mix in.
						MainViewModel.ImportReadings = new ObservableCollection<string>();
						try 
						{
							using (StreamReader oReader = new StreamReader(oFile.FullPath))
							{
							    // Peek returns -1 at the end of the stream, so every line
							    // including the last is read.
							    while (
									oReader.Peek() >= 0
								){
									MainViewModel.ImportReadings.Add(oReader.ReadLine());
								}
							}
							await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new MeterReadingImportPage(iID.ToString()));
						}
						// Only a missing file is told as such; other errors go to the handler below.
						catch (FileNotFoundException)
						{
							string sMsg = mdlFunctions.Literal("File not found", "SYS_MsgErrorFileNotFound_Title");
							Toast.MakeText(global::Android.App.Application.Context, sMsg, ToastLength.Long).Show();
						}
					}
					// Cleared even when no file was picked, so the next OnAppearing reloads.
					DefaultViewModel.IsDataLoaded = false;
				}
			}
	        catch (Exception ex)
	        {
				AppGlobal.ErrorHandler(ex);
	        }
		}

		async void mnuSettings_Click(object sender, EventArgs e)
		{
			await App.ShowSettings(sender, e);
		}

		async void mnuMore_Click(object sender, EventArgs e)
		{
		}

		#endregion
    }
}
