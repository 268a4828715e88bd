/*
 * A page that imports meter readings from raw text lines held in MainViewModel.ImportReadings into
 * the meter whose numeric id is passed to the constructor. On appearing, it fills the pickers,
 * localises the labels, loads the meter once and shows the raw lines. Choosing a delimiter splits
 * every line into up to ten columns and reveals the column pickers and the row range. The import
 * button checks those choices, asks for confirmation and passes the split rows to
 * MainViewModel.SaveImportReadings. SetUI moves some controls between two grid arrangements
 * whenever the page's size changes.
 */
using Shared.ViewModels;
using VELROREN;
using VELROREN.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Shared
{
	public partial class MeterReadingImportPage : ContentPage
	{
		/// <summary>
		/// Holds the meter id as text. OnAppearing and abbImport_Click both parse it, and
		/// OnAppearing leaves the page when parsing fails.
		/// </summary>
		private string _sUniqueID = "";

		/// <summary>
		/// The last accepted delimiter index. It starts at -1, so the first valid pick always
		/// counts as a change, and it is the value restored when the blank entry is picked.
		/// </summary>
		private int _iComboBoxSelectedIndex = -1;
		/// <summary>
		/// True while OnAppearing runs, so the selection events raised by FillCombos setting
		/// SelectedIndex to 0 do not split or react to anything.
		/// </summary>
		private bool _bDontSynchronize;
		/// <summary>
		/// Starts false, so SetUI moves controls only when the page first gets a landscape size, or
		/// later switches between orientations.
		/// </summary>
		private bool _bIsLandscape;

		/// <summary>
		/// Rebuilt on every accepted delimiter change and handed to SaveImportReadings. It stays
		/// null until a delimiter has been chosen.
		/// </summary>
		private ObservableCollection<ImportItemViewModel> ImportReadingsSplitted;


		/// <summary>
		/// Stores the id before InitializeComponent. An exception goes to the shared error handler,
		/// so construction still returns a page.
		/// </summary>
		public MeterReadingImportPage(string sUniqueID)
		{
			try
			{
				_sUniqueID = sUniqueID;

				InitializeComponent();
			}
			catch (Exception ex)
			{
				VELROREN.AppGlobal.ErrorHandler(ex);
			}
		}


		#region Properties

		private MeterViewModel _defaultViewModel = null;
		/// <summary>
		/// Created lazily and kept for the page's lifetime, so IsDataLoaded stops the meter from
		/// being reloaded each time the page reappears.
		/// </summary>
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

		#endregion


		#region Private Event Methods 

		/// <summary>
		/// Runs every time the page appears. A non-numeric id sends the user straight back.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			try
			{
				Int32 iID = 0;
				if (Int32.TryParse(_sUniqueID, out iID))
				{
					// Set before FillCombos so the picker events fired while filling are ignored.
					// The finally block clears the flag again, even after an error.
					_bDontSynchronize = true;

					FillCombos();

					lblTZ.Text = mdlFunctions.Literal("Column delimiter", "lblTZ.Text");
					lblColMeterQuantity.Text = mdlFunctions.Literal("Meter quantity column", "lblColMeterQuantity.Text");
					lblColReadingTime.Text = mdlFunctions.Literal("Reading time column", "lblColReadingTime.Text");
					lblRowsFrom.Text = mdlFunctions.Literal("Rows", "lblRowsFrom.Text");
					lblRowsTo.Text = mdlFunctions.Literal("to", "lblRowsTo.Text");
					abbImport.Text = mdlFunctions.Literal("Import", "abbImport.Text");

					if (!DefaultViewModel.IsDataLoaded)
					{
						await DefaultViewModel.LoadData(iID);
					}

					this.BindingContext = DefaultViewModel.Item;

					// Shows the unsplit lines until a delimiter is chosen.
					lstMeterReadingsUnformatted.ItemsSource = MainViewModel.ImportReadings;

					// The row range defaults to 1 through the line count. With no lines, both
					// boxes stay at 1.
					txtRowsFrom.Text = "1";
					txtRowsTo.Text = "1";

					if (MainViewModel.ImportReadings.Count > 0)
					{
						txtRowsTo.Text = MainViewModel.ImportReadings.Count.ToString();
					}

					if (DefaultViewModel.Item != null)
					{
						this.Title = DefaultViewModel.Item.Title;
					}
				}
				else
				{
					await Navigation.PopAsync();
				}
			}
			catch (Exception ex)
			{
				VELROREN.AppGlobal.ErrorHandler(ex);
			}
			finally
			{
				_bDontSynchronize = false;
			}
		}


        /// <summary>
        /// Called on every size allocation. SetUI itself only acts when the orientation changes.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

			SetUI();
        }

        private void cboTZ_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				// Acts only when the index really changed, events are not suppressed and the meter
				// is loaded.
				if ((cboTZ.SelectedIndex != _iComboBoxSelectedIndex) && (!_bDontSynchronize) && (DefaultViewModel.IsDataLoaded))
				{
					Char cTZ;
					Int32 iItem = cboTZ.SelectedIndex;

					switch (iItem)
					{
						case 1:
							cTZ = ';';
							break;
						case 2:
							cTZ = ',';
							break;
						case 3:
							cTZ = '|';
							break;
						case 4:
							cTZ = '\t';
							break;
						default:
							// The blank entry at index 0, or any unknown index, restores the
							// previous accepted index. The event that restore raises then matches
							// _iComboBoxSelectedIndex and is ignored.
							cboTZ.SelectedIndex = _iComboBoxSelectedIndex;
							return;
					}

					_iComboBoxSelectedIndex = cboTZ.SelectedIndex;

					// A fresh collection each time, so switching delimiter re-splits every raw
					// line from scratch.
					ImportReadingsSplitted = new ObservableCollection<ImportItemViewModel>();

					Int32 iCurrentItem = 0;
					foreach (String sRecord in MainViewModel.ImportReadings)
					{
						// Example: the line "A;B;C" split on ';' gives Col01 "A", Col02 "B" and
						// Col03 "C". Reading sSplit[3] then throws, so Col04 to Col10 keep their
						// defaults, but the row is still added. Fields after the tenth are
						// dropped.
						String[] sSplit = sRecord.Split(cTZ, StringSplitOptions.None);

						ImportItemViewModel item = new ImportItemViewModel();
						// RowNumber is 1-based and counts every line, short ones included, which
						// lines it up with the row range boxes.
						iCurrentItem += 1;

						try
						{
							item.RowNumber = iCurrentItem;
							item.Col01 = sSplit[0];
							item.Col02 = sSplit[1];
							item.Col03 = sSplit[2];
							item.Col04 = sSplit[3];
							item.Col05 = sSplit[4];
							item.Col06 = sSplit[5];
							item.Col07 = sSplit[6];
							item.Col08 = sSplit[7];
							item.Col09 = sSplit[8];
							item.Col10 = sSplit[9];
						}
                        catch (Exception)
						{
							// Exception on index out of bounds - do nothing
						}

						ImportReadingsSplitted.Add(item);
					}

					lstMeterReadings.ItemsSource = ImportReadingsSplitted;

					// Swaps the raw list for the split grid, then reveals the column pickers and
					// the row range.
					lstMeterReadingsUnformatted.IsVisible = false;

					lstMeterReadings.IsVisible = true;
					grdMeterReadingsHeader.IsVisible = true;

					cboColMeterQuantity.IsVisible = true;
					cboColReadingTime.IsVisible = true;

					lblColMeterQuantity.IsVisible = true;
					lblColReadingTime.IsVisible = true;

					stlRows.IsVisible = true;
				}
			}
			catch (Exception ex)
			{
				VELROREN.AppGlobal.ErrorHandler(ex);
			}
		}

		private void cboColReadingTime_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				if (!_bDontSynchronize)
				{
					if (DefaultViewModel.IsDataLoaded)
					{

					}
				}
			}
			catch (Exception ex)
			{
				VELROREN.AppGlobal.ErrorHandler(ex);
			}
		}

		private void cboColMeterQuantity_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				if (!_bDontSynchronize)
				{
					if (DefaultViewModel.IsDataLoaded)
					{

					}
				}
			}
			catch (Exception ex)
			{
				VELROREN.AppGlobal.ErrorHandler(ex);
			}
		}

		/// <summary>
		/// The checks run in order. Each failure shows a message, focuses the offending control and
		/// returns. The blank first picker entry trims to empty, so it counts as nothing selected.
		/// </summary>
		private async void abbImport_Click(object sender, EventArgs e)
		{
			try
			{
				if (String.IsNullOrEmpty(cboTZ.SelectedText.Trim()))
				{
					await mdlFunctions.MsgBox("Bitte geben Sie ein Spalten-Trennzeichen ein.", "", null, "MsgWarningColumnSeparatorMissing", "", -1, -1, this, null);

					cboTZ.Focus();
					return;
				}

				if (String.IsNullOrEmpty(cboColReadingTime.SelectedText.Trim()))
				{
					await mdlFunctions.MsgBox("Bitte wählen Sie die Spalte mit der Ablesezeit.", "", null, "MsgWarningColumnWithReadingTimeMissing", "", -1, -1, this, null);

					cboColReadingTime.Focus();
					return;
				}

				if (String.IsNullOrEmpty(cboColMeterQuantity.SelectedText.Trim()))
				{
					await mdlFunctions.MsgBox("Bitte wählen Sie die Spalte mit dem Zählerstand.", "", null, "MsgWarningColumnWithMeterQuantityMissing", "", -1, -1, this, null);

					cboColMeterQuantity.Focus();
					return;
				}

				// Compared by letter, so choosing the same column for both fields is rejected.
				if (cboColMeterQuantity.SelectedText.Trim() == cboColReadingTime.SelectedText.Trim())
				{
					await mdlFunctions.MsgBox("Die festgelegten Spalten für Zählerstand und Ablesezeit sind identisch. Bitte korrigieren Sie Ihre Angaben.", "", null, "MsgWarningColumnWithMeterQuantityInvalid", "", -1, -1, this, null);

					cboColMeterQuantity.Focus();
					return;
				}

                Int32 iRowsFrom;
                if (!Int32.TryParse(txtRowsFrom.Text, out iRowsFrom))
                {
                    await mdlFunctions.MsgBox("Bitte geben Sie eine gültige Zahl ein.", lblRowsFrom.Text, null, "SYS_MsgWarningInvalidNumber", "", -1, -1, this, null);

                    txtRowsFrom.Focus();
                    return;
                }

                Int32 iRowsTo;
                if (!Int32.TryParse(txtRowsTo.Text, out iRowsTo))
                {
                    await mdlFunctions.MsgBox("Bitte geben Sie eine gültige Zahl ein.", lblRowsTo.Text, null, "SYS_MsgWarningInvalidNumber", "", -1, -1, this, null);

                    txtRowsTo.Focus();
                    return;
                }

				// Equal bounds are allowed. For example, from 3 to 3 imports a single row.
				if (iRowsFrom > iRowsTo)
                {
                    await mdlFunctions.MsgBox("Die letzte zu importierende Zeile darf nicht vor der ersten liegen.", "", null, "MsgWarningImportLastRowBeforeFirstRow", "", -1, -1, this, null);

                    txtRowsTo.Focus();
                    return;
                }

                List<String> sButtons = new List<string>() { "YES", "NO" };
                // A result of 0 means the first button, "YES". The meter title is passed along
                // with the text that contains the (&01) marker.
                if (await mdlFunctions.MsgBox("Do you really want to import readings for '(&01)'? This will overwrite existing readings for the current meter version.", abbImport.Text, sButtons, "MsgAskForImportReadings", "", -1, -1, this, DefaultViewModel.Item.Title) == 0)
				{
					Int32 iID = 0;
					// Falls back to 0 if the id no longer parses.
					if (!Int32.TryParse(_sUniqueID, out iID))
					{
						iID = 0;
					}

					// Passes the chosen column letters, not picker indices. Only a positive result
					// clears the shared raw lines and leaves the page; otherwise the page stays as
					// it is.
					if (await MainViewModel.SaveImportReadings(ImportReadingsSplitted, cboColReadingTime.SelectedText, cboColMeterQuantity.SelectedText, iRowsFrom, iRowsTo, iID) > 0)
					{
						MainViewModel.ImportReadings.Clear();
						await Navigation.PopAsync();
					}
				}
			}
			catch (Exception ex)
			{
				VELROREN.AppGlobal.ErrorHandler(ex);
			}
		}

		#endregion


		#region Private Methods
		
		/// <summary>
		/// Each UniqueId equals the item's list position. Delimiter positions 1 to 4 therefore
		/// match the cases in cboTZ_SelectionChanged, and letters A to J match Col01 to Col10.
		/// </summary>
		private void FillCombos()
		{
			try
			{
				ObservableCollection<ItemViewModel> Items = new ObservableCollection<ItemViewModel>();

				ItemViewModel item = null;

				item = new ItemViewModel() { UniqueId = 0.ToString(), Title = " " };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 1.ToString(), Title = ";" };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 2.ToString(), Title = "," };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 3.ToString(), Title = "|" };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 4.ToString(), Title = "Tab" };
				Items.Add(item);

				cboTZ.ItemsSource = Items;
				cboTZ.SelectedIndex = 0;


				// The column combos get a new collection, so cboTZ keeps the delimiters for its
				// rows, SelectedText and SelectedItem.
				Items = new ObservableCollection<ItemViewModel>();

				item = new ItemViewModel() { UniqueId = 0.ToString(), Title = " " };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 1.ToString(), Title = "A" };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 2.ToString(), Title = "B" };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 3.ToString(), Title = "C" };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 4.ToString(), Title = "D" };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 5.ToString(), Title = "E" };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 6.ToString(), Title = "F" };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 7.ToString(), Title = "G" };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 8.ToString(), Title = "H" };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 9.ToString(), Title = "I" };
				Items.Add(item);

				item = new ItemViewModel() { UniqueId = 10.ToString(), Title = "J" };
				Items.Add(item);

				cboColMeterQuantity.ItemsSource = Items;
				cboColMeterQuantity.SelectedIndex = 0;

				// Both column pickers share one collection, each with its blank entry selected at
				// first.
				cboColReadingTime.ItemsSource = Items;
				cboColReadingTime.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				VELROREN.AppGlobal.ErrorHandler(ex);
			}
		}

        /// <summary>
        /// Compares width with height to pick between two fixed placements. Portrait stacks reading
        /// time, quantity and the row range in grid rows 1 to 3. Landscape puts reading time in row
        /// 0, columns 2 and 3, and puts quantity and the row range in row 1.
        /// </summary>
        private void SetUI()
        {
			try
			{
				if (this.Width < this.Height)
				{
                    if (this._bIsLandscape)
                    {
                        this._bIsLandscape = false;

						Grid.SetRow(lblColReadingTime, 1);
						Grid.SetColumn(lblColReadingTime, 0);

						Grid.SetRow(cboColReadingTime, 1);
						Grid.SetColumn(cboColReadingTime, 1);

						Grid.SetRow(lblColMeterQuantity, 2);
						Grid.SetColumn(lblColMeterQuantity, 0);

						Grid.SetRow(cboColMeterQuantity, 2);
						Grid.SetColumn(cboColMeterQuantity, 1);

						Grid.SetRow(stlRows, 3);
						Grid.SetColumn(stlRows, 0);
					}
				}
				else
				{
                    if (!this._bIsLandscape)
                    {
                        this._bIsLandscape = true;

						Grid.SetRow(lblColReadingTime, 0);
						Grid.SetColumn(lblColReadingTime, 2);

						Grid.SetRow(cboColReadingTime, 0);
						Grid.SetColumn(cboColReadingTime, 3);

						Grid.SetRow(lblColMeterQuantity, 1);
						Grid.SetColumn(lblColMeterQuantity, 0);

						Grid.SetRow(cboColMeterQuantity, 1);
						Grid.SetColumn(cboColMeterQuantity, 1);

						Grid.SetRow(stlRows, 1);
						Grid.SetColumn(stlRows, 2);
					}
                }

            }
            catch (Exception)
			{
                // Layout change failed while view still not initialized
			}
		}

		#endregion
	}
}
