/*
 * Shows the statistic readings of one meter as a chart, a list or a PDF. OnAppearing loads the
 * data through MeterViewModel, binds the page and fills the statistic, year and month pickers
 * through FillCombos. It then draws the first view with LoadChartContents and preselects the
 * newest year and month. LoadChartContents turns the selected statistic's UniqueId into a date
 * window and visibility flags, builds data points and sets the chart series, or shows the list
 * instead. _bDontSynchronize stops the picker handlers from reloading while OnAppearing sets
 * things up. SetUI and Grid_SizeChanged move the pickers between grid rows and columns and size
 * the chart in pixels; the PDF export relies on that sizing.
 */
#pragma warning disable 1591

namespace Shared
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using PdfSharp.Drawing;
	using PdfSharp.Pdf;
	using VELROREN;
	using VELROREN.Controls;
	using Shared.ViewModels;
	using Xamarin.Essentials;
	using Xamarin.Forms;
	using Plugin.CurrentActivity;

	public partial class MeterReadingChartPage : ContentPage
	{
		/// <summary>
		/// Series type from the roaming setting "ChartSeriesType": 0 builds line series, 1 builds
		/// bar series, and any other value leaves the series collection empty.
		/// </summary>
		private int _iChartSeriesType = 0;
		/// <summary>
		/// Last combo position seen by cboStatistic_SelectionChanged, so a repeated event with the
		/// same index does nothing. This is a position in the picker, not the entry's UniqueId.
		/// </summary>
		private int _iComboBoxSelectedIndex = 0;
		/// <summary>
		/// Orientation that SetUI last applied. It starts false, so the first landscape size
		/// triggers the row 0 layout.
		/// </summary>
		private bool _bIsLandscape = false;
		/// <summary>
		/// True while OnAppearing loads and fills the pickers, so their SelectionChanged handlers
		/// skip LoadChartContents; a finally block resets it.
		/// </summary>
		private bool _bDontSynchronize = false;
		/// <summary>
		/// Set when an export starts, so the next OnAppearing, after returning from the share or
		/// viewer activity, is skipped once instead of reloading the page.
		/// </summary>
		private bool _bPdfIsCreated = false;
		/// <summary>
		/// Pixels per layout unit. It stays 0 until Grid_SizeChanged first reads it, and it
		/// converts layout heights into the pixel values used for the chart and the screenshot.
		/// </summary>
		private float _fDisplayDensity = 0;
		private bool _bIsTablet = false;
		/// <summary>
		/// Meter id as text. It is parsed to int in OnAppearing and again for the month statistic
		/// reload.
		/// </summary>
		private string _sUniqueID = "";

		public MeterReadingChartPage(string sUniqueID)
		{
			try
			{
				this._sUniqueID = sUniqueID;
				this.InitializeComponent();
				// Each caption comes from mdlFunctions.Literal with a default text and a lookup
				// key.
				this.lblNoStatisticData.Text = mdlFunctions.Literal("No statistic data...", "lblNoStatisticData.Text");
				this.lblMonth.Text = mdlFunctions.Literal("Month", "lblMonth.Text");
				this.lblZaehlervers_Nr.Text = mdlFunctions.Literal("Version", "lblVersionNr.Text");
				this.lblMeterQuantity.Text = mdlFunctions.Literal("Quantity", "lblMeterQuantity_Short.Text");
				this.lblConsumption.Text = mdlFunctions.Literal("Consumption", "lblConsumption_Short.Text");
				this.lblChangeToLastMonthCaption.Text = mdlFunctions.Literal("Change to previous month:", "lblChangeToLastMonthCaption.Text");
				this.lblChangeToLastYearsMonthCaption.Text = mdlFunctions.Literal("Change to previous year's month:", "lblChangeToLastYearsMonthCaption.Text");
				// On narrow screens the month and year pickers move to grid row 1, below the
				// statistic picker, with the month picker in column 0.
				if (App.ScreenWidth < this._iMinWidthForOneRowSelectionGrid)
				{
					Grid.SetRow(this.dprMonth, 1);
					Grid.SetColumn(this.dprMonth, 0);
					Grid.SetRow(this.dprYear, 1);
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		public ViewModels.MeterViewModel DefaultViewModel
		{
			get
			{
				// Created lazily, so every member of the page uses the same view model instance.
				if (this._defaultViewModel == null) this._defaultViewModel = new ViewModels.MeterViewModel();
				return this._defaultViewModel;
			}
		}
		ViewModels.MeterViewModel _defaultViewModel = null;

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Skips exactly one appearance after a PDF export; the flag is cleared, so later
			// appearances reload normally.
			if (this._bPdfIsCreated)
			{
				this._bPdfIsCreated = false;
				return;
			}

			try
			{
				int iUniqueID = 0;
				// A non-numeric id goes to the else branch, which closes the page.
				if (int.TryParse(this._sUniqueID, out iUniqueID))
				{
					this._bDontSynchronize = true;

					// Data is loaded only on the first appearance; later appearances reuse it.
					if (!this.DefaultViewModel.IsDataLoaded)
					{
						//Load statistic data
						await this.DefaultViewModel.LoadData(iUniqueID, true);
					}

					this.BindingContext = this.DefaultViewModel.Item;

					// FillCombos sets the statistic index to 0, but with _bDontSynchronize true
					// the handler does not load the chart.
					this.FillCombos();

					// With no readings the page shows only the message label; the chart and all
					// pickers are hidden.
					if (this.DefaultViewModel.StatisticValues == null || this.DefaultViewModel.StatisticValues.Count == 0)
					{
						//No statistic data exists for this meter
						this.LineChart.IsVisible = false;
						this.lblNoStatisticData.IsVisible = true;
						this.lblNoStatisticData.VerticalOptions = LayoutOptions.Start;
						this.cboStatistic.IsVisible = false;
						this.dprYear.IsVisible = false;
						this.dprMonth.IsVisible = false;
					}
					else
					{
						#region "Enable/disable chart graph type: Line or bar..."

						// TryParse writes 0 when the setting cannot be parsed, so the chart falls
						// back to line series.
						int.TryParse(AppGlobal.getRoamingSetting("ChartSeriesType", 0).ToString(), out this._iChartSeriesType);

						#endregion

						//Chart (last 24 months):
						if (this.cboStatistic.SelectedIndex == 0)
						{
							//Selected Index will change automatically when additional statistic data is available
							await this.LoadChartContents();
						}
						else
						{
							// Setting the index raises cboStatistic_SelectionChanged. While
							// _bDontSynchronize is true, that handler only records the index and
							// moves the year picker; it does not build the chart.
							this.cboStatistic.SelectedIndex = 0;
						}

						//Pre-Selections of year and month related statistics
						try
						{
							// The newest reading selects its year by matching the picker text and
							// its month as a 0-based index. A year missing from the picker gives
							// IndexOf -1, and any exception is swallowed.
							var LastStatisticEntryWeKnow = this.DefaultViewModel.StatisticValues.OrderByDescending(r => r.ReadingTime).First();
							this.dprYear.SelectedIndex = this.dprYear.Items.IndexOf(LastStatisticEntryWeKnow.ReadingTime.Year.ToString());
							this.dprMonth.SelectedIndex = LastStatisticEntryWeKnow.ReadingTime.Month - 1;
						}
						catch
						{
						}
					}

					if (this.DefaultViewModel.Item != null) this.Title = this.DefaultViewModel.Item.Title;
				}
				else
				{
					// Reached only when the id is not numeric.
					await this.Navigation.PopAsync();
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
			finally
			{
				// Reset on every path, including errors, so the picker handlers work again
				// afterwards.
				this._bDontSynchronize = false;
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// Runs on each layout pass, so turning the device rearranges the pickers through
			// SetUI.
			this.SetUI();
		}

		private async void abbCreatePDF_Click(object sender, EventArgs e)
		{
			string sFileName = null;

			try
			{
				// The file name is built from the item title and the selected statistic title,
				// passed through FileNameLegal. The month and year are appended only when their
				// pickers are visible; a -1 picker index is swallowed by the empty catch.
				string sPdfFileTitle = AppGlobal.FileNameLegal(this.DefaultViewModel.Item.Title + " " + ((VELROREN.ViewModels.ItemViewModel)this.cboStatistic.SelectedItem).Title);
				try
				{
					if (this.dprMonth.IsVisible) sPdfFileTitle += " " + this.dprMonth.Items[this.dprMonth.SelectedIndex];
					if (this.dprYear.IsVisible) sPdfFileTitle += " " + this.dprYear.Items[this.dprYear.SelectedIndex];
				}
				catch
				{
				}
				sFileName = sPdfFileTitle + ".pdf";

				bool bOpenDocument = false;
				// Set before either export path, so returning from the share activity does not
				// reload the page.
				this._bPdfIsCreated = true;

				// A visible chart means the export is a screenshot; otherwise a text table is
				// written from the readings.
				if (this.LineChart.IsVisible)
				{
					//PDF of chart:
					if (this._bIsLandscape)
					{
						await mdlFunctions.MsgBox("PDF-Dateien für Verbrauchsdiagramme können nur im Hochformat erstellt werden", "", null, "MsgWarningPdfChartNotInLandscapeMode");
						return;
					}


					bool HasPermission = await AppGlobal.CheckAndRequestStorageWritePermission();
					if (!HasPermission) return;

					var screenshotManager = new ScreenshotManager();
					// Height in pixels: the screen height minus the chart's HeightRequest, minus
					// the menu height (32, or 48 on tablets) times the density. For example, 2000
					// - 1400 - 32 * 2.75 = 512, which is passed to CaptureAsync.
					double fChartHeight = App.ScreenHeightPx - LineChart.HeightRequest;
					double fMenueHight = 32;
					if (this._bIsTablet) fMenueHight += 16;
					fChartHeight -= fMenueHight * this._fDisplayDensity; //Subtract selection height and 2 x frame distance
					var pdfBytes = await screenshotManager.CaptureAsync(true, (int)fChartHeight);
					MemoryStream ScreenImageStream = new MemoryStream(pdfBytes, 0, pdfBytes.Length);

					// Create a new PDF document
					PdfDocument ScreenShotDocument = new PdfDocument();
					// Create an empty page
					PdfPage ScreenShotPage = ScreenShotDocument.AddPage();
					// Get an XGraphics object for drawing
					XGraphics ScreenShotGraphics = XGraphics.FromPdfPage(ScreenShotPage);
					int iLeftSpace = 25;
					var pdfImage = XImage.FromStream(ScreenImageStream);
					// The screenshot is stretched onto the page, leaving 25 points free left,
					// right and at the bottom: a page of width W gets an image W - 50 wide.
					ScreenShotGraphics.DrawImage(pdfImage, iLeftSpace, 0, ScreenShotPage.Width - (iLeftSpace * 2), ScreenShotPage.Height - iLeftSpace);

					// Create a font
					XFont xfont;
					// Font or drawing failures are swallowed, so the PDF is still saved without
					// its heading.
					try
					{
						xfont = new XFont("sans-serif", 28, XFontStyleEx.Bold);
						if (xfont != null)
						{
							XSolidBrush xbrush = new XSolidBrush(XColors.White);
							// Pixel height of the screen band above PageLayout, scaled to page
							// points by the page height / screen pixels ratio. For example, (2000
							// - 700 * 2.5) * (842 / 2000) = 105.25 points. That band is painted
							// white, and the title is drawn over it.
							double fChartOffsetY = (App.ScreenHeightPx - this.PageLayout.Height * this._fDisplayDensity) * ((double)ScreenShotPage.Height / App.ScreenHeightPx);
							ScreenShotGraphics.DrawRectangle(xbrush, 0, 0, ScreenShotPage.Width, fChartOffsetY);
							// The title is centred in a 45-point band starting at y 25; the
							// subtitle uses the next band, starting at y 70.
							ScreenShotGraphics.DrawString(this.DefaultViewModel.Item.Title, xfont, XBrushes.Black, new XRect(0, iLeftSpace, ScreenShotPage.Width, 45), XStringFormats.Center);
							xfont = new XFont("sans-serif", 20, XFontStyleEx.Bold);
							ScreenShotGraphics.DrawString(this.DefaultViewModel.Item.Subtitle, xfont, XBrushes.Black, new XRect(0, iLeftSpace + 45, ScreenShotPage.Width, 45), XStringFormats.Center);
						}
					}
					catch
					{
					}

					string sScreenShotDocumentFilename = Path.Combine(AppGlobal.localFolder.FullName, sFileName);
					// Saved to the app's local folder first; the public copy below is optional.
					ScreenShotDocument.Save(sScreenShotDocumentFilename);
					try
					{
						ScreenShotGraphics.Dispose();
						ScreenShotDocument.Dispose();
						ScreenShotGraphics = null;
						ScreenShotDocument = null;
						ScreenImageStream.Dispose();
						ScreenImageStream = null;
					}
					catch
					{
					}

					string sFileName_FullName = "";
					// On success the public path is shared and a toast names the file. If the copy
					// fails, the local file is used instead.
					if (AppGlobal.CopyToPublicDirectory(sFileName, out sFileName_FullName))
					{ 
						//Inform user that file has been created:
						Android.Widget.Toast.MakeText(Android.App.Application.Context, mdlFunctions.Literal("Datei wurde erstellt und in Dokumente-Ordner kopiert: ((&01)).", "SYS_MsgInfoFileCreated", "", new string[] { sFileName }), Android.Widget.ToastLength.Long).Show();
					}
					else
					{
						sFileName_FullName = sScreenShotDocumentFilename;
					}

					Android.Net.Uri sPdfFileUri;
					// From Android N on, a content URI from the FileProvider with authority
					// package name + ".fileprovider" is used; older versions get a plain file URI.
					if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
					{
						sPdfFileUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", new Java.IO.File(sFileName_FullName));
					}
					else sPdfFileUri = Android.Net.Uri.FromFile(new Java.IO.File(sFileName_FullName));

					try
					{
						// bOpenDocument is set false above, so the share chooser runs. The URI is
						// sent both as the intent data and as ExtraStream.
						if (bOpenDocument)
						{
							Android.Content.Intent sIntentOpenPdf = new Android.Content.Intent(Android.Content.Intent.ActionView);
							sIntentOpenPdf.SetDataAndType(sPdfFileUri, "application/pdf");
							sIntentOpenPdf.SetFlags(Android.Content.ActivityFlags.NewTask);
							CrossCurrentActivity.Current.Activity.StartActivity(sIntentOpenPdf);
						}
						else
						{
							Android.Content.Intent sIntentSharePdf = new Android.Content.Intent(Android.Content.Intent.ActionSend);
							sIntentSharePdf.SetDataAndType(sPdfFileUri, "application/pdf");
							sIntentSharePdf.PutExtra(Android.Content.Intent.ExtraStream, sPdfFileUri);
							CrossCurrentActivity.Current.Activity.StartActivity(Android.Content.Intent.CreateChooser(sIntentSharePdf, "Send to"));
						}

					}
					catch (Android.Content.ActivityNotFoundException ex)
					{
						// When no app can handle the intent, only a stack trace is printed and the
						// user sees nothing.
						ex.PrintStackTrace();
					}

					return;
				}

				#region "Table report..."

				IEnumerable<ReadingItemViewModel> sStatisticData = this.DefaultViewModel.StatisticValues;
				List<string> sPdfLines = new List<string>();
				string sPdfLine = null;
				// With no readings, no table file is made.
				if (sStatisticData.Count() == 0) return;

				PDF p = new PDF();

				int iStatisticDataCounter = sStatisticData.Count();

				//Enough for max. 3 years (the newest months, newest first):
				if (iStatisticDataCounter > 36) iStatisticDataCounter = 36;

				// Walks backwards from the last element over at most 36 rows. With 50 readings,
				// indexes 49 down to 14 are used.
				for (int iRowNo = sStatisticData.Count() - 1; iRowNo >= sStatisticData.Count() - iStatisticDataCounter; iRowNo--)
				{
					var sRowData = sStatisticData.ElementAt(iRowNo);
					// Month names follow the current culture. Each field is right-aligned by
					// padding it to a width of 20, 5, 22 or 18 characters, so a value longer than
					// its width gives new string a negative count, which throws into the outer
					// catch.
					string sReadingTime = sRowData.ReadingTime.ToString("MMMM yyyy");

					//&10/&20 20/32   &2/&5 05/32   &22/&32 32/32   &5/&N2 n2   &18/&32 32/32   &7/&n2 n2
					string[] sPdfTemplate = new string[] {
						sReadingTime,
						new string(' ', 20 - sReadingTime.Length),
						new string(' ', 5 - sRowData.VersionNr.ToString().Length),
						sRowData.VersionNr.ToString(),
						new string(' ', 22 - sRowData.MeterQuantity.ToString("N2").Length),
						sRowData.MeterQuantity.ToString("N2"),
						new string(' ', 18 - sRowData.Consumption.ToString("N2").Length),
						sRowData.Consumption.ToString("N2")
					};

					// Lines over 96 characters are split by PDF.WrapText; shorter ones are added
					// as they are.
					sPdfLine = string.Concat(sPdfTemplate);
					if (sPdfLine.Length > 96)
					{
						sPdfLines.AddRange(p.WrapText(sPdfLine, 96));
					}
					else
					{
						sPdfLines.Add(sPdfLine);
					}
				}

				// The file title becomes the first line and is followed by an empty line, then the
				// rows. The file is written by PDF.CreateFile.
				if (sPdfLines != null && sPdfLines.Count > 0)
				{
					//Add headline:
					sPdfLines.Insert(0, sPdfFileTitle);

					//Add blank line:
					sPdfLines.Insert(1, "");

					await p.CreateFile(sFileName, sPdfLines.ToArray(), false, "F6", 12, 18, "F0", 20, 32, 56, 760);
				}

				#endregion
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
			finally
			{
				// Cleared after either export path, including errors.
				sFileName = null;
			}
		}

		private async void cboStatistic_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				// Ignores events that report the index already recorded, such as those raised when
				// OnAppearing resets it.
				if (this.cboStatistic.SelectedIndex != this._iComboBoxSelectedIndex)
				{
					this._iComboBoxSelectedIndex = this.cboStatistic.SelectedIndex;

					// Positions 1 and 3 are the entries with UniqueId 6 and 3 in FillCombos order,
					// which both show the month picker. On narrow portrait screens the year picker
					// then sits in column 1, beside the month picker.
					if (this._iComboBoxSelectedIndex == 1 || this._iComboBoxSelectedIndex == 3)
					{
						//Move Year Selection to right column if no more space:
						if (!this._bIsLandscape && this.Width < this._iMinWidthForOneRowSelectionGrid) Grid.SetColumn(this.dprYear, 1);
					}
					else
					{
						//Move Year Selection to left column if no more space:
						if (!this._bIsLandscape && this.Width < this._iMinWidthForOneRowSelectionGrid) Grid.SetColumn(this.dprYear, 0);
					}

					// After the chart or list is rebuilt, the list scrolls to its selected item.
					// Exceptions in this handler are swallowed without reporting.
					if (!this._bDontSynchronize && this.DefaultViewModel.IsDataLoaded == true)
					{
						await this.LoadChartContents();

						this.lstMeterReadings.ScrollTo(this.lstMeterReadings.SelectedItem, ScrollToPosition.Start, true);
					}
				}
			}
			catch
			{
			}
		}

		private async void dprYear_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				// Same guard as the other pickers: no reload during OnAppearing setup or before
				// the data exists.
				if (!this._bDontSynchronize && this.DefaultViewModel.IsDataLoaded == true)
				{
					await this.LoadChartContents();
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		private async void dprMonth_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				if (!this._bDontSynchronize && this.DefaultViewModel.IsDataLoaded == true)
				{
					await this.LoadChartContents();
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		/// <summary>
		/// Fills the flags and dDate from the statistic UniqueId, updates picker visibility, then
		/// either shows the list or builds chart points. Yearly sums, per-day values of one month,
		/// or monthly values of a twelve-month window are used, depending on the flags.
		/// </summary>
		private async Task LoadChartContents()
		{
			try
			{
				DateTime dDate = new DateTime();
				DataPointCollection chartItems = new DataPointCollection();
				DataPointCollection chartItems2 = new DataPointCollection();

				bool bAllYears = false;
				bool bShowYearSelection = false;
				bool bShowMonthSelection = false;
				bool bShowList = false;
				bool bMonthStatistic = false;

				int iYear = 0;
				int iCmbStatistic = 0;
				// The switch uses the entry's UniqueId, not its combo position, so the order in
				// FillCombos can change freely.
				int.TryParse(((VELROREN.ViewModels.ItemViewModel)this.cboStatistic.SelectedItem).UniqueId, out iCmbStatistic);

				switch (iCmbStatistic)
				{
					case 1:
						#region "Last 12 months:"

						// Case 1 ends the window at the newest reading, or at today if that lookup
						// throws. The filter below keeps readings after dDate minus one year, up
						// to and including dDate.
						dDate = DateTime.Today;
						try
						{
							//Will be used as selection:
							var sLastStatisticEntry = this.DefaultViewModel.StatisticValues.OrderByDescending(r => r.ReadingTime).First();
							dDate = sLastStatisticEntry.ReadingTime;
						}
						catch
						{
						}

						break;
					#endregion
					case 2:
						#region "Year statistic:"

						bShowYearSelection = true;
						// The window ends at the last second of the picked year, so it covers the
						// readings of that calendar year.
						if (int.TryParse(this.dprYear.Items[this.dprYear.SelectedIndex], out iYear))
						{
							dDate = new DateTime(iYear, 12, 31, 23, 59, 59);
						}

						break;
					#endregion
					case 3:
						#region "Month statistic:"

						int iMeterID = 0;
						bShowMonthSelection = true;
						bShowYearSelection = true;
						bMonthStatistic = true;

						// Case 3 uses the first day of the picked year and month. LoadData is
						// called again with that date before the per-day values are read below.
						if (int.TryParse(this.dprYear.Items[this.dprYear.SelectedIndex], out iYear))
						{
							dDate = new DateTime(iYear, this.dprMonth.SelectedIndex + 1, 1);
						}

						int.TryParse(this._sUniqueID, out iMeterID);

						await this.DefaultViewModel.LoadData(iMeterID, true, dDate);

						break;
					#endregion
					case 4:
						#region "Yearly consumption:"

						// Case 4 sums every reading per calendar year; dDate is not used for
						// filtering here.
						dDate = DateTime.Today;
						bAllYears = true;

						break;
				#endregion
					case 5:
						#region "List:"

						bShowList = true;

						// The list source is set only once and lists the readings newest first.
						if (this.lstMeterReadings.ItemsSource == null) this.lstMeterReadings.ItemsSource = this.DefaultViewModel.StatisticValues.OrderByDescending(r => r.ReadingTime);

						break;
					#endregion
					case 6:
						#region "12 Monate ab..."

						bShowMonthSelection = true;
						bShowYearSelection = true;

						// Case 6 runs from the picked month M of year Y to one second before month
						// M of year Y+1. Minus one year, the filter starts after the last second
						// of month M-1 of year Y, so it keeps months M of Y through M-1 of Y+1.
						if (int.TryParse(this.dprYear.Items[this.dprYear.SelectedIndex], out iYear))
						{
							dDate = new DateTime(iYear, this.dprMonth.SelectedIndex + 1, 1);
							dDate = dDate.AddYears(1).AddSeconds(-1); //Include entries of first month in year of selected date...
						}

						break;
				#endregion
					case 7:
						#region "Jahressummen ab"

						bShowMonthSelection = true;
						// Case 7 gives yearly sums whose year starts at the picked month; January
						// gives plain calendar years.
						dDate = DateTime.Today;
						bAllYears = true;

						break;
						#endregion
				}

				//Set visibility of controls: from default visibility (select other selection)!
				this.LineChart.IsVisible = false;
				if (bShowMonthSelection)
				{
					this.dprMonth.IsVisible = true;
				}
				else
				{
					this.dprMonth.IsVisible = false;
				}

				if (bShowYearSelection)
				{
					this.dprYear.IsVisible = true;
				}
				else
				{
					this.dprYear.IsVisible = false;
				}

				if (bShowList)
				{
					// The list view returns early in both branches, so no chart is built for it.
					if (this.DefaultViewModel.StatisticValues.Count == 0)
					{
						this.grdMeterReadings.IsVisible = false;
						this.lblNoStatisticData.IsVisible = true;
						return;
					}
					else
					{
						this.grdMeterReadings.IsVisible = true;
						this.lblNoStatisticData.IsVisible = false;

						try
						{
							if (this.lstMeterReadings.SelectedItem == null)
							{
								// With nothing selected, the last element of StatisticValues is
								// selected, which also fills the change labels through
								// lstMeterReadings_ItemSelected.
								this.lstMeterReadings.SelectedItem = this.DefaultViewModel.StatisticValues.Last();
							}
							this.lstMeterReadings.ScrollTo(this.lstMeterReadings.SelectedItem, ScrollToPosition.Start, true);
						}
						catch
						{
						}

						return;
					}
				}
				else
				{
					this.grdMeterReadings.IsVisible = false;
				}

				if (bAllYears)
				{
					double fConsumptionSum = 0;
					int iCounterYear = 0;
					string ChartPointTitle;

					// Month index 0 is January, where seasons equal calendar years, so the simpler
					// grouping is used.
					if (!bShowMonthSelection || this.dprMonth.SelectedIndex == 0)
					{
						#region "Yearly statistic..."

						bool bSmallYearFormat = false;

						if (this.DefaultViewModel.StatisticValues.Count > 0)
						{
							//Review date span:
							if (this.DefaultViewModel.StatisticValues.Last().ReadingTime.Year - this.DefaultViewModel.StatisticValues.First().ReadingTime.Year > 9) bSmallYearFormat = true;
						}

						// Sums runs of consecutive readings with the same year and emits a point
						// whenever the year changes. This relies on the list order keeping each
						// year's readings together.
						foreach (var r in this.DefaultViewModel.StatisticValues)
						{
							if (iCounterYear == 0)
							{
								iCounterYear = r.ReadingTime.Year;
							}
							if (r.ReadingTime.Year == iCounterYear)
							{
								fConsumptionSum += r.Consumption;
							}
							else
							{
								if (bSmallYearFormat)
								{
									chartItems.Add(new DataPoint(iCounterYear.ToString().Substring(2), fConsumptionSum));
								}
								else
								{
									chartItems.Add(new DataPoint(iCounterYear.ToString(), fConsumptionSum));
								}
								fConsumptionSum = r.Consumption;
								iCounterYear = r.ReadingTime.Year;
							}
						}
						// The final year is emitted only with a nonzero sum, so a last year that
						// sums to 0 gets no point.
						if (fConsumptionSum != 0)
						{
							if (bSmallYearFormat)
							{
								chartItems.Add(new DataPoint(iCounterYear.ToString().Substring(2), fConsumptionSum));
							}
							else
							{
								chartItems.Add(new DataPoint(iCounterYear.ToString(), fConsumptionSum));
							}
						}

						#endregion
					}
					else
					{
						#region "Yearly statistic with selected first month..."

						// Month number of the season start, 1-based, so the picker index plus one.
						int iMonthIndex = this.dprMonth.SelectedIndex + 1;
						bool bSmallYearFormat = false;

						if (this.DefaultViewModel.StatisticValues.Count > 0)
						{
							//Review date span:
							if (this.DefaultViewModel.StatisticValues.Last().ReadingTime.Year - this.DefaultViewModel.StatisticValues.First().ReadingTime.Year > 5) bSmallYearFormat = true;
						}

						//Consumption of first year
						foreach (var r in this.DefaultViewModel.StatisticValues)
						{
							if (iCounterYear == 0)
							{
								iCounterYear = r.ReadingTime.Year;
								// A first reading before the start month belongs to the season
								// that began in the previous year. For a start in month 7, a
								// reading in month 3 of year Y opens season Y-1.
								if (r.ReadingTime.Month < iMonthIndex) iCounterYear -= 1; //Change to year of previous entries...
							}
							// A reading joins the current season if it is in the counter year at
							// or after the start month, or in the following year before the start
							// month; otherwise the season is closed.
							if (r.ReadingTime.Year == iCounterYear)
							{
								if (r.ReadingTime.Month >= iMonthIndex)
								{
									fConsumptionSum += r.Consumption;
									continue;
								}
							}
							if (r.ReadingTime.Year == iCounterYear + 1)
							{
								if (r.ReadingTime.Month < iMonthIndex)
								{
									fConsumptionSum += r.Consumption;
									continue;
								}
							}

							//Consumtion of new year:
							if (bSmallYearFormat)
							{
								// Season labels read like "Y/YY": the first year is shortened only
								// when the span is over 5 years, while the second is always two
								// digits.
								ChartPointTitle = iCounterYear.ToString().Substring(2) + "/" + (iCounterYear + 1).ToString().Substring(2);
							}
							else
							{
								ChartPointTitle = iCounterYear.ToString() + "/" + (iCounterYear + 1).ToString().Substring(2);
							}
							chartItems.Add(new DataPoint(ChartPointTitle, fConsumptionSum));
							// The reading that closed the season opens the next one, and its year
							// becomes the counter year.
							fConsumptionSum = r.Consumption;
							iCounterYear = r.ReadingTime.Year;
						}
						if (fConsumptionSum != 0)
						{
							if (bSmallYearFormat)
							{
								ChartPointTitle = iCounterYear.ToString().Substring(2) + "/" + (iCounterYear + 1).ToString().Substring(2);
							}
							else
							{
								ChartPointTitle = iCounterYear.ToString() + "/" + (iCounterYear + 1).ToString().Substring(2);
							}
							chartItems.Add(new DataPoint(ChartPointTitle, fConsumptionSum));
						}

						#endregion
					}
				}
				else
				{
					if (bMonthStatistic)
					{
						// Per-day points for the picked month, from its first day up to the first
						// day of the next month. Labels are the day number followed by a literal
						// dot, and values are rounded to two decimals.
						foreach (var r in this.DefaultViewModel.StatisticPerDayValues.Where(r => r.ReadingTime >= dDate && r.ReadingTime < dDate.AddMonths(1)))
						{
							chartItems.Add(new DataPoint(r.ReadingTime.ToString("dd\\."), Math.Round(r.Consumption, 2)));
						}
						// The same month one year earlier, taken from StatisticPerDay2Values,
						// becomes the comparison series.
						foreach (var r in this.DefaultViewModel.StatisticPerDay2Values.Where(r => r.ReadingTime >= dDate.AddYears(-1) && r.ReadingTime < dDate.AddYears(-1).AddMonths(1)))
						{
							chartItems2.Add(new DataPoint(r.ReadingTime.ToString("dd\\."), Math.Round(r.Consumption, 2)));
						}
					}
					else
					{
						// Monthly points in the window (dDate minus one year, dDate], labelled
						// with the abbreviated month name.
						foreach (var r in this.DefaultViewModel.StatisticValues.Where(r => r.ReadingTime > dDate.AddYears(-1) && r.ReadingTime <= dDate))
						{
							chartItems.Add(new DataPoint(r.ReadingTime.ToString("MMM"), Math.Round(r.Consumption, 2)));
						}
					}
				}

				// With no points, only the message label is shown, because the chart was hidden
				// above.
				if (chartItems == null || chartItems.Count == 0)
				{
					this.lblNoStatisticData.IsVisible = true;
					return;
				}

				//Define and display chart line:
				string strSeriesColor1 = "#FF4586D8";
				string strSeriesColor2 = "#add8e6";
				string strSeriesColor3 = "#ffdc0b";

				this.lblNoStatisticData.IsVisible = false;
				this.LineChart.Series.Clear();
				// Spacing is 14 for one series and drops to 6 when the previous-year series is
				// added.
				this.LineChart.Spacing = 14;

				SeriesCollection newchartitems = new SeriesCollection();
				switch (this._iChartSeriesType)
				{
					case 0:
						// In line mode, the previous-year series is inserted before the current
						// one. Both series get a "MMMM yyyy" legend.
						newchartitems.Add(new Series() { Color = Color.FromHex(strSeriesColor1), Type = ChartType.Line, Points = chartItems });
						if (bMonthStatistic && chartItems2.Count > 0)
						{
							var previousYearColor = Color.FromHex(strSeriesColor3);
							newchartitems[0].Legend = dDate.ToString("MMMM yyyy");
							newchartitems.Insert(0, new Series() { Color = previousYearColor, Type = ChartType.Line, Points = chartItems2, Legend = dDate.AddYears(-1).ToString("MMMM yyyy") });
							this.LineChart.Spacing = 6;
						}
						break;
					case 1:
						// In bar mode, the previous-year series is appended after the current one,
						// in its own colour.
						newchartitems.Add(new Series() { Color = Color.FromHex(strSeriesColor1), Type = ChartType.Bar, Points = chartItems });
						if (bMonthStatistic && chartItems2.Count > 0)
						{
							newchartitems[0].Legend = dDate.ToString("MMMM yyyy");
							newchartitems.Add(new Series() { Color = Color.FromHex(strSeriesColor2), Type = ChartType.Bar, Points = chartItems2, Legend = dDate.AddYears(-1).ToString("MMMM yyyy") });
							this.LineChart.Spacing = 6;
						}
						break;
				}

				// The picker layout is updated before the chart becomes visible with its new
				// series.
				this.SetUI();

				this.LineChart.IsVisible = true;
				this.LineChart.Series = newchartitems;
			}

			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		private void lstMeterReadings_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				if (e.SelectedItem != null)
				{
					var r = (ReadingItemViewModel)e.SelectedItem;

					Color sChangeColor = this.lblChangeToLastMonthCaption.TextColor;

					#region "Change to last month:"

					// Adding a day, stepping back a month and removing the day keeps month-end
					// readings at month end. The last day of a 30-day month maps to the 31st of a
					// preceding 31-day month, where AddMonths(-1) alone would give the 30th.
					DateTime dVormonat = r.ReadingTime.AddDays(1).AddMonths(-1).AddDays(-1);
					// The comparison needs a reading with exactly that timestamp; otherwise "-" is
					// shown.
					var sVormonatSammlung = from R in this.DefaultViewModel.StatisticValues where R.ReadingTime == dVormonat select R;

					this.grdChange.IsVisible = true;
					if (sVormonatSammlung.Count() > 0)
					{
						// Relative change shown as a percentage, for example 110 against 100 gives
						// 0.1, shown as 10 %. Changes of at least +0.5 % turn red, those of -0.5 %
						// or less turn lime, and anything in between keeps the caption colour.
						double fChange = (r.Consumption - sVormonatSammlung.First().Consumption) / sVormonatSammlung.First().Consumption;
						this.lblChangeToLastMonth.Text = fChange.ToString("P");
						if (fChange >= 0.005) sChangeColor = Color.Red;
						if (fChange <= -0.005) sChangeColor = Color.Lime;
					}
					else
					{
						this.lblChangeToLastMonth.Text = "-";
					}
					this.lblChangeToLastMonth.TextColor = sChangeColor;

					#endregion

					#region "Change to last year's month"

					Color sChangeToLastYearsMonthColor = this.lblChangeToLastMonthCaption.TextColor;

					// The same month-end rule one year back, so the last day of February maps to
					// the last day of February a year earlier, including the 29th in leap years.
					DateTime dVorjahresmonat = r.ReadingTime.AddDays(1).AddYears(-1).AddDays(-1);
					var sVorjahrSammlung = from R in this.DefaultViewModel.StatisticValues where R.ReadingTime == dVorjahresmonat select R;

					if (sVorjahrSammlung.Count() > 0)
					{
						double fChange = (r.Consumption - sVorjahrSammlung.First().Consumption) / sVorjahrSammlung.First().Consumption;
						this.lblChangeToLastYearsMonth.Text = fChange.ToString("P");
						if (fChange >= 0.005) sChangeToLastYearsMonthColor = Color.Red;
						if (fChange <= -0.005) sChangeToLastYearsMonthColor = Color.Lime;
					}
					else
					{
						this.lblChangeToLastYearsMonth.Text = "-";
					}
					this.lblChangeToLastYearsMonth.TextColor = sChangeToLastYearsMonthColor;

					#endregion

					return;
				}
				// A null selection hides the change grid.
				this.grdChange.IsVisible = false;
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
				this.grdChange.IsVisible = false;
			}
		}

		private void FillCombos()
		{
			try
			{
				var items = new List<VELROREN.ViewModels.ItemViewModel>();
				VELROREN.ViewModels.ItemViewModel ContentItem = null;

				// The picker order differs from the UniqueIds, so combo position and
				// LoadChartContents case number must not be confused.
				ContentItem = new VELROREN.ViewModels.ItemViewModel() { UniqueId = "1", Title = mdlFunctions.Literal("Letzte 12 Monate", "LitStatisticLast12Months") };
				items.Add(ContentItem);

				ContentItem = new VELROREN.ViewModels.ItemViewModel() { UniqueId = "6", Title = mdlFunctions.Literal("12 Monate ab", "LitStatistic12MonthsFrom") };
				items.Add(ContentItem);

				ContentItem = new VELROREN.ViewModels.ItemViewModel() { UniqueId = "2", Title = mdlFunctions.Literal("Jahresstatistik", "LitStatisticYear") };
				items.Add(ContentItem);

				ContentItem = new VELROREN.ViewModels.ItemViewModel() { UniqueId = "3", Title = mdlFunctions.Literal("Monatsstatistik", "LitStatisticMonth") };
				items.Add(ContentItem);

				ContentItem = new VELROREN.ViewModels.ItemViewModel() { UniqueId = "4", Title = mdlFunctions.Literal("Jahressummen", "LitStatisticYears") };
				items.Add(ContentItem);

				ContentItem = new VELROREN.ViewModels.ItemViewModel() { UniqueId = "7", Title = mdlFunctions.Literal("Jahressummen ab", "LitStatisticYearsFrom") };
				items.Add(ContentItem);

				ContentItem = new VELROREN.ViewModels.ItemViewModel() { UniqueId = "5", Title = mdlFunctions.Literal("Liste", "LitStatisticList") };
				items.Add(ContentItem);

				this.cboStatistic.ItemsSource = items.AsEnumerable();
				// While _bDontSynchronize is true, this reset does not trigger a chart load.
				this.cboStatistic.SelectedIndex = 0;

				this.dprYear.Items.Clear();
				// The year range runs from the earliest reading to the current year. Without
				// readings, the First call throws and the range starts ten years back.
				int iCounter = DateTime.Today.Year - 10;
				try
				{
					iCounter = this.DefaultViewModel.StatisticValues.OrderBy(r => r.ReadingTime).First().ReadingTime.Year;
				}
				catch
				{
				}
				for (var i = iCounter; i <= DateTime.Today.Year; i++)
				{
					this.dprYear.Items.Add(i.ToString());
				}

				var oMonths = new List<VELROREN.ViewModels.ItemViewModel>();
				for (var i = 1; i <= 12; i++)
				{
					// Month names use the current culture. Position 0 is month 1, which matches
					// the SelectedIndex + 1 arithmetic elsewhere.
					oMonths.Add(new VELROREN.ViewModels.ItemViewModel() { UniqueId = i.ToString(), Title = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(i) });
				}
				this.dprMonth.ItemsSource = oMonths.AsEnumerable();
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		/// <summary>
		/// Width in layout units below which the month and year pickers need a second row.
		/// </summary>
		private int _iMinWidthForOneRowSelectionGrid = 420;

		private void SetUI()
		{
			try
			{
				// Width at least equal to height counts as landscape. All pickers then share row
				// 0, with month in column 1 and year in column 2.
				if (this.Width >= this.Height)
				{
					//Landscape mode:

					if (!this._bIsLandscape)
					{
						this._bIsLandscape = true;

						Grid.SetRow(this.dprMonth, 0);
						Grid.SetColumn(this.dprMonth, 1);

						Grid.SetRow(this.dprYear, 0);
						Grid.SetColumn(this.dprYear, 2);
					}
				}
				else
				{
					//Portrait mode:

					if (this._bIsLandscape)
					{
						this._bIsLandscape = false;

						// In narrow portrait the pickers go to row 1. The year picker's column
						// follows the same combo positions 1 and 3 as
						// cboStatistic_SelectionChanged.
						if (this.Width < this._iMinWidthForOneRowSelectionGrid)
						{
							Grid.SetRow(this.dprMonth, 1);
							Grid.SetColumn(this.dprMonth, 0);

							Grid.SetRow(this.dprYear, 1);

							if (this._iComboBoxSelectedIndex == 1 || this._iComboBoxSelectedIndex == 3)
							{
								Grid.SetColumn(this.dprYear, 1);
							}
							else
							{
								Grid.SetColumn(this.dprYear, 0);
							}
						}
						else
						{
							Grid.SetRow(this.dprMonth, 0);
							Grid.SetColumn(this.dprMonth, 1);

							Grid.SetRow(this.dprYear, 0);
							Grid.SetColumn(this.dprYear, 2);
						}
					}
				}
			}
			catch
			{
			}
		}

		private void Grid_SizeChanged(object sender, EventArgs e)
		{
			try
			{
				// Height of the selection area, plus 16 on tablets, matching the menu height
				// subtracted in the PDF screenshot.
				double fPdfHeaderHeight = 32;	//Selection area

				// Density and idiom are read once, on the first size change.
				if (this._fDisplayDensity == 0)
				{
					var metrics = CrossCurrentActivity.Current.Activity.Resources.DisplayMetrics;
					this._fDisplayDensity = metrics.Density;
					if (Device.Idiom == TargetIdiom.Tablet) this._bIsTablet = true;
				}

				if (this._bIsTablet) fPdfHeaderHeight += 16;

				// The height and width changes are grouped between BatchBegin and BatchCommit.
				this.LineChart.BatchBegin();
				// The chart height is the layout height minus the selection grid's top, the
				// statistic picker, any picker in row 1 and the header, in pixels. For example,
				// (700 - 10 - 40 - 40 - 32) * 2.5 = 1445.
				if (this.dprYear.IsVisible && Grid.GetRow(this.dprYear) == 1)
				{
					this.LineChart.HeightRequest = (this.PageLayout.Height - this.grdSelection.Y - this.cboStatistic.Height - this.dprYear.Height - fPdfHeaderHeight) * this._fDisplayDensity;

				}
				else if (this.dprMonth.IsVisible && Grid.GetRow(this.dprMonth) == 1)
				{
					this.LineChart.HeightRequest = (this.PageLayout.Height - this.grdSelection.Y - this.cboStatistic.Height - this.dprMonth.Height - fPdfHeaderHeight) * this._fDisplayDensity;
				}
				else
				{
					this.LineChart.HeightRequest = (this.PageLayout.Height - this.grdSelection.Y - this.cboStatistic.Height - fPdfHeaderHeight) * this._fDisplayDensity;
				}
				// Width is the layout width less 5 units, converted to pixels.
				this.LineChart.WidthRequest = (this.PageLayout.Width - 5) * this._fDisplayDensity;
				this.LineChart.BatchCommit();
			}
			catch
			{
			}
		}
	}
}
