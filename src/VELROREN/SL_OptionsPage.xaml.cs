/*
 * Options page for three stored roaming settings: chart type, CSV column separator and flashlight
 * use. The constructor localizes the title and labels, fills the pickers, then loads the saved
 * values into the controls. Each change handler writes its control's value back under the same key
 * that GetSettings reads. The two picker handlers store a value only when the selection is a valid
 * index; otherwise they restore the saved one.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VELROREN
{
	public partial class OptionsPage : ContentPage {

		public OptionsPage() {
			try {

				InitializeComponent();

				Title = mdlFunctions.Literal("Options", "SYS_pivotItemOptions.Header");

				lblChartSeriesType.Text = mdlFunctions.Literal("Chart type for overview of consumption", "lblChartSeriesType.Text");
				lblCsvSeparator.Text = mdlFunctions.Literal("Column separator for export as CSV file", "lblCsvSeparator.Text");
				lblFlashlight.Text = mdlFunctions.Literal("Use Flashlight for reading", "lblFlashlight.Text");

				// Pickers must be filled before GetSettings, which selects by index and by item
				// text.
				FillCombos();
				GetSettings();

			} catch { }
		}

		private void GetSettings() {
			try {

				int i_state = 0;
				string s_separator = "";
				Boolean b_state = false;

				// The stored value goes through ToString and int parsing; if parsing fails, the
				// first entry (line chart, index 0) is selected.
				if (int.TryParse(AppGlobal.getRoamingSetting("ChartSeriesType", 0).ToString(), out i_state)) {
					cboChartSeriesType.SelectedIndex = i_state;
				} else {
					cboChartSeriesType.SelectedIndex = 0;
				}

				s_separator = AppGlobal.getRoamingSetting("CsvSeparator", "").ToString();
				// With no saved separator the default follows the UI culture: a comma decimal
				// separator, as in 1,5, gives ";" so numbers don't split columns; otherwise ",".
				if (String.IsNullOrEmpty(s_separator)) {
					s_separator = ",";
					if (CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator == ",") {
						s_separator = ";";
					} 
				}
				cboCsvSeparator.SelectedItem = s_separator;

				// If the stored text isn't a valid Boolean, b_state stays false and the switch
				// shows off.
				Boolean.TryParse(AppGlobal.getRoamingSetting("bFlashlight", false).ToString(), out b_state);
				optFlashlight.IsToggled = b_state;

			} catch (Exception ex) {
				AppGlobal.ErrorHandler(ex);
			}
		}

		private void FillCombos() {
			try {

				cboChartSeriesType.Items.Clear();
				cboChartSeriesType.Items.Add(mdlFunctions.Literal("Liniendiagramm", "LitLineChart"));
				cboChartSeriesType.Items.Add(mdlFunctions.Literal("Säulendiagramm", "LitColumnChart"));

				cboCsvSeparator.Items.Clear();
				cboCsvSeparator.Items.Add(";");
				cboCsvSeparator.Items.Add(",");
				cboCsvSeparator.Items.Add("|");
				cboCsvSeparator.Items.Add("Tab");

			} catch (Exception ex) {
				AppGlobal.ErrorHandler(ex);
			}
		}

		private void cboChartSeriesType_SelectionChanged(object sender, EventArgs e) {
			try {

				// Indices 0 and 1 are the two chart entries; -1 (nothing selected) restores the
				// saved index instead of storing it.
				if ((cboChartSeriesType.SelectedIndex >= 0) && (cboChartSeriesType.SelectedIndex <= 1)) {
					AppGlobal.setRoamingSetting("ChartSeriesType", cboChartSeriesType.SelectedIndex);
				} else {
					int i_state = 0;
					if (int.TryParse(AppGlobal.getRoamingSetting("ChartSeriesType", 0).ToString(), out i_state)) {
						cboChartSeriesType.SelectedIndex = i_state;
					}
				}

			} catch (Exception ex) {
				AppGlobal.ErrorHandler(ex);
			}
		}

		private void cboCsvSeparator_SelectionChanged(object sender, EventArgs e) {
			try {

				// Indices 0 to 3 are the four separators; the item text is stored, so a tab is
				// saved as the word "Tab".
				if ((cboCsvSeparator.SelectedIndex >= 0) && (cboCsvSeparator.SelectedIndex <= 3)) {
					AppGlobal.setRoamingSetting("CsvSeparator", cboCsvSeparator.SelectedItem);
				} else {
					// Same fallback default as in GetSettings.
					string s_separator = AppGlobal.getRoamingSetting("CsvSeparator", "").ToString();
					if (String.IsNullOrEmpty(s_separator)) {
						s_separator = ",";
						if (CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator == ",") {
							s_separator = ";";
						}
					}
					cboCsvSeparator.SelectedItem = s_separator;
				}

			} catch (Exception ex) {
				AppGlobal.ErrorHandler(ex);
			}
		}

		private void optFlashlight_Toggled(object sender, EventArgs e) {
			try {

				// Every toggle is saved at once; there is no separate save step.
				if (optFlashlight != null) {
					Boolean b_state = optFlashlight.IsToggled;
					AppGlobal.setRoamingSetting("bFlashlight", b_state);
				}

			} catch (Exception ex) {
				AppGlobal.ErrorHandler(ex);
			}
		}


	}
}
