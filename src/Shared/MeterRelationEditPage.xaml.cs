/*
 * A Xamarin.Forms page for adding or editing a meter relation: a title, a note, and up to four
 * meter pairs, computed either as a quotient or a sum. OnAppearing fills eight meter pickers from
 * App.ViewModel and, for an existing id, loads the relation and selects its meters. SaveData
 * validates the fields and then updates or adds through App.ViewModel. Navigation after a save
 * depends on _iNewID. The back button and Cancel share the _bIsSaved flag, so a prompt about
 * unsaved changes appears only while HasChanges finds edits and nothing has been saved or
 * discarded.
 */
using Plugin.InAppBilling;
using Shared.ViewModels;
using VELROREN;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Shared
{
	public partial class MeterRelationEditPage : ContentPage
	{

		/// <summary>
		/// Relation id as text; "" or "0" means add mode, and any other number is loaded in
		/// OnAppearing.
		/// </summary>
		private string _sUniqueID = "";
		/// <summary>
		/// Set after a successful save or an explicit discard; while true, OnBackButtonPressed lets
		/// the page close without asking.
		/// </summary>
		private bool _bIsSaved = false;
		/// <summary>
		/// Id returned by AddMeterRelationAsync; it stays 0 after an update, which abbSave_Click
		/// uses to pick its navigation path.
		/// </summary>
		private int _iNewID = 0;
		/// <summary>
		/// The stored relation, loaded only in edit mode; null in add mode, and SaveData,
		/// HasChanges and abbDelete_Click branch on that.
		/// </summary>
		public RelationItemViewModel Item { get; set; }

		/// <summary>
		/// Only builds the XAML; the id stays "", so OnAppearing treats the page as add mode, but
		/// the labels and type choices are not filled in here.
		/// </summary>
		public MeterRelationEditPage ()
		{
			try
			{
				InitializeComponent();

			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		public MeterRelationEditPage (string sUniqueID)
		{
			try
			{
				InitializeComponent();

				_sUniqueID = sUniqueID;
				// Empty or "0" is add mode, the same test OnAppearing makes by parsing.
				if (string.IsNullOrEmpty(_sUniqueID) || _sUniqueID == "0")
				{
					Title = mdlFunctions.Literal("Add relation","LitAddRelation");
				}
				else
				{
					Title = mdlFunctions.Literal("Edit","SYS_abbEdit.Label");
				}

				lblTitle.Text = mdlFunctions.Literal("Title","SYS_lblTitle.Text");
				lblCalculationType.Text = mdlFunctions.Literal("Berechnung von","lblCalculationType.Text");
				lblMeter1_Id.Text = mdlFunctions.Literal("Zähler 1","lblMeter1_Id.Text");
				lblMeter2_Id.Text = mdlFunctions.Literal("Zähler 2","lblMeter2_Id.Text");

				lblDescription.Text = mdlFunctions.Literal("Note","lblDescription.Text");

				abbSave.Text = mdlFunctions.Literal("Save","SYS_abbSave.Label");
				abbCancel.Text = mdlFunctions.Literal("Cancel","SYS_abbCancel.Label");

				// The order matters: index 0 is quotient and index 1 is sum, and
				// cboType_SelectionChanged, ValidateData, SaveData and OnAppearing all test
				// SelectedIndex == 1 for sum.
				cboType.Items.Add(mdlFunctions.Literal("Quotient","LitCalculationTypeQuotient"));
				cboType.Items.Add(mdlFunctions.Literal("Sum","LitCalculationTypeSum"));

				// A relation that does not exist yet cannot be deleted, so the Delete toolbar item
				// is removed in add mode.
				if (string.IsNullOrEmpty(_sUniqueID) || _sUniqueID == "0")
				{
					if (ToolbarItems.Contains(abbDelete))
					{
						ToolbarItems.Remove(abbDelete);
					}
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		/// <summary>
		/// Runs each time the page appears, so in edit mode the pickers and text fields are filled
		/// again from the stored relation.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			try
			{
				int iUniqueID = 0;

				// The meter list comes from App.ViewModel.Items, so it has to be loaded before the
				// pickers are bound.
				if (!App.ViewModel.IsDataLoaded)
				{
					await App.ViewModel.LoadData();
				}

				List<VELROREN.ViewModels.ItemViewModel> items = App.ViewModel.Items.ToList().Select(m => m).ToList();
				// A blank entry with UniqueId "0" goes at index 0 so a meter can be cleared;
				// SaveData parses it to 0, the same as no selection.
				items.Insert(0, new VELROREN.ViewModels.ItemViewModel() { UniqueId = "0", Title = "" });

				// Each picker gets its own Select enumerable over the same list, so all eight
				// offer the same meters with the blank entry first.
				cboMeter1_Id.ItemsSource = items.Select(m => m);

				cboMeter2_Id.ItemsSource = items.Select(m => m);

				cboMeter1b_Id.ItemsSource = items.Select(m => m);
				cboMeter2b_Id.ItemsSource = items.Select(m => m);

				cboMeter1c_Id.ItemsSource = items.Select(m => m);
				cboMeter2c_Id.ItemsSource = items.Select(m => m);

				cboMeter1d_Id.ItemsSource = items.Select(m => m);
				cboMeter2d_Id.ItemsSource = items.Select(m => m);

				// Only a numeric id other than 0 loads an existing relation; an empty id or "0"
				// opens the page in add mode, as the constructor does.
				if (int.TryParse(_sUniqueID, out iUniqueID) && iUniqueID != 0)
				{
					Item = await App.ViewModel.LoadMeterRelationAsync(iUniqueID);
					// The fields show the stored relation again, so later edits are unsaved.
					_bIsSaved = false;

					txtTitle.Text = Item.Title;

					txtDescription.Text = Item.Description;

					// The picker is matched by comparing the item's UniqueId with the stored id as
					// a string; if nothing matches, the selection is left as it was.
					foreach (VELROREN.ViewModels.ItemViewModel itm in cboMeter1_Id.ItemsSource)
					{
						if (itm.UniqueId == Item.Meter1_Id.ToString())
						{
							cboMeter1_Id.SelectedItem = itm;
							break;
						}
					}

					// A nonzero second meter means quotient (index 0); 0 means sum (index 1).
					// SaveData stores 0 for every second meter in sum mode, so the type survives
					// saving and reloading.
					if (Item.Meter2_Id != 0)
					{
						cboType.SelectedIndex = 0;
						foreach (VELROREN.ViewModels.ItemViewModel itm in cboMeter2_Id.ItemsSource)
						{
							if (itm.UniqueId == Item.Meter2_Id.ToString())
							{
								cboMeter2_Id.SelectedItem = itm;
								break;
							}
						}
					}
					else
					{
						cboType.SelectedIndex = 1;
					}

					// An id of 0 is skipped, so that picker stays unselected rather than showing
					// the blank entry.
					if (Item.Meter1b_Id != 0)
					{
						foreach (VELROREN.ViewModels.ItemViewModel itm in cboMeter1b_Id.ItemsSource)
						{
							if (itm.UniqueId == Item.Meter1b_Id.ToString())
							{
								cboMeter1b_Id.SelectedItem = itm;
								break;
							}
						}
					}

					if (Item.Meter2b_Id != 0)
					{
						foreach (VELROREN.ViewModels.ItemViewModel itm in cboMeter2b_Id.ItemsSource)
						{
							if (itm.UniqueId == Item.Meter2b_Id.ToString())
							{
								cboMeter2b_Id.SelectedItem = itm;
								break;
							}
						}
					}
					if (Item.Meter1c_Id != 0)
					{
						foreach (VELROREN.ViewModels.ItemViewModel itm in cboMeter1c_Id.ItemsSource)
						{
							if (itm.UniqueId == Item.Meter1c_Id.ToString())
							{
								cboMeter1c_Id.SelectedItem = itm;
								break;
							}
						}
					}

					if (Item.Meter2c_Id != 0)
					{
						foreach (VELROREN.ViewModels.ItemViewModel itm in cboMeter2c_Id.ItemsSource)
						{
							if (itm.UniqueId == Item.Meter2c_Id.ToString())
							{
								cboMeter2c_Id.SelectedItem = itm;
								break;
							}
						}
					}

					
					if (Item.Meter1d_Id != 0)
					{
						foreach (VELROREN.ViewModels.ItemViewModel itm in cboMeter1d_Id.ItemsSource)
						{
							if (itm.UniqueId == Item.Meter1d_Id.ToString())
							{
								cboMeter1d_Id.SelectedItem = itm;
								break;
							}
						}
					}

					if (Item.Meter2d_Id != 0)
					{
						foreach (VELROREN.ViewModels.ItemViewModel itm in cboMeter2d_Id.ItemsSource)
						{
							if (itm.UniqueId == Item.Meter2d_Id.ToString())
							{
								cboMeter2d_Id.SelectedItem = itm;
								break;
							}
						}
					}


				}
				else
				{
					// Add mode starts as quotient, and focus goes to the title field.
					cboType.SelectedIndex = 0;

					txtTitle.Focus();
				}

				return;
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}

		}


		/// <summary>
		/// Returning true keeps the page open while the async prompt runs; the prompt then pops the
		/// page itself.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			try
			{

				if (!_bIsSaved)
				{
					if (HasChanges())
					{
						// The dialog has to be awaited, but this override is synchronous, so the
						// prompt is scheduled on the main thread.
						Device.BeginInvokeOnMainThread(async () =>
						{
							try
							{
								int iRet = await mdlFunctions.MsgBox("Wollen Sie Ihre Änderungen speichern?","",new List<string>(){"YES","NO"},"SYS_MsgAskForSave","", -1, -1, this, null);
								// 0 is YES: save, and close only if SaveData succeeds, so a failed
								// validation keeps the page open. 1 is NO: discard. Any other
								// result leaves the page open.
								if (iRet == 0)
								{
									// save and then close page
									if (await SaveData())
									{
										// Close on main thread;
										await Navigation.PopAsync();
									}
								}
								else if (iRet == 1)
								{
									// Marks the edits as discarded, so later back presses no
									// longer prompt.
									_bIsSaved = true;
									// Close on main thread;
									await Navigation.PopAsync();
								}
							}
							catch { }


						});

						return true;

					}
				}
			}
			catch { }

			// Without unsaved changes, or if anything above throws, default back navigation
			// applies.
			return base.OnBackButtonPressed();
		}







		/// <summary>
		/// Sum mode (index 1) hides the label and pickers for the second meters, because SaveData
		/// ignores them for sums; the first meter label is retitled for each mode.
		/// </summary>
		private void cboType_SelectionChanged(object sender, EventArgs e)
		{

			try
			{
				bool bSum = false;

				if (cboType.SelectedIndex == 1)
				{
					bSum = true;
					lblMeter1_Id.Text = VELROREN.mdlFunctions.Literal("Zähler", "lblMeter1_Id_Add.Text");
				}
				else
				{
					lblMeter1_Id.Text = mdlFunctions.Literal("Zähler (Dividend)","lblMeter1_Id.Text");
				}

				lblMeter2_Id.IsVisible = !bSum;
				cboMeter2_Id.IsVisible = !bSum;
				cboMeter2b_Id.IsVisible = !bSum;
				cboMeter2c_Id.IsVisible = !bSum;
				cboMeter2d_Id.IsVisible = !bSum;

			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}



		/// <summary>
		/// Works only when a stored relation is loaded; it asks first, and the page closes only if
		/// DeleteMeterRelationAsync reports success.
		/// </summary>
		async void abbDelete_Click(object sender, EventArgs e)
		{
			try
			{

				if (Item != null)
				{
					if (await mdlFunctions.MsgBox("Wollen Sie '(&01)' wirklich löschen?", abbDelete.Text, new List<string>() { "YES","NO" }, "SYS_MsgAskForDeleteSomething","", -1, -1, this, new string[] { Item.Title }) == 0)
					{
						// DELETE
						bool ok = await App.ViewModel.DeleteMeterRelationAsync(Item.Relation_Id);

						if (ok)
						{
							await Navigation.PopAsync();
						}
					}
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		/// <summary>
		/// Navigation depends on SaveData. After an update (_iNewID is 0), the page tries to
		/// refresh its host tab page. After an add, it is replaced by a page for the new relation.
		/// </summary>
		async void abbSave_Click(object sender, EventArgs e)
		{
			try{

				if (await SaveData())
				{
					if (_iNewID == 0)
					{
						int iPopPage = 0;
						try
						{
							// Assumes this page is a child of a MeterRelationPage whose first
							// child is the chart page. Any cast or lookup failure falls through to
							// a plain pop without animation.
							MeterRelationPage multipage = (MeterRelationPage)Parent;

							MeterRelationChartPage chartPage = (MeterRelationChartPage)multipage.Children.First();

							// Clearing IsDataLoaded makes the chart page load the saved relation
							// again; the tab title follows the new title.
							chartPage.DefaultViewModel.IsDataLoaded = false;
							multipage.Title = txtTitle.Text;
							multipage.CurrentPage = chartPage;
						}
						catch
						{
							iPopPage = 1;
						}

						if (iPopPage == 1)
						{
							await Navigation.PopAsync(false);
						}
					}
					else
					{
						// Pushing the new relation's page and then removing this one keeps the
						// edit page off the back stack.
						await Navigation.PushAsync(new MeterRelationPage(_iNewID.ToString(), txtTitle.Text));
						Navigation.RemovePage(this);
					}
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}

		/// <summary>
		/// Discards the edits: the flag stops OnBackButtonPressed from prompting, and the page is
		/// popped without saving.
		/// </summary>
		async void abbCancel_Click(object sender, EventArgs e)
		{

			try
			{
				_bIsSaved = true;
				await Navigation.PopAsync();
			}
			catch (Exception ex)
			{
				VELROREN.AppGlobal.ErrorHandler(ex);
			}
		}

		/// <summary>
		/// Returns false on failed validation or on any exception, which goes to
		/// AppGlobal.ErrorHandler; on success it sets _bIsSaved, and in add mode it also sets
		/// _iNewID.
		/// </summary>
		private async Task<bool> SaveData()
		{

			try
			{

				//Validation
				if (!await ValidateData())
				{
					return false;
				}

				//SAVE
				string sUniqueID = "";
				int iMeter1ID = 0;
				int iMeter2ID = 0;
				int iMeter1bID = 0;
				int iMeter2bID = 0;
				int iMeter1cID = 0;
				int iMeter2cID = 0;
				int iMeter1dID = 0;
				int iMeter2dID = 0;
				try
				{
					// A loaded Item means update by its Relation_Id; otherwise sUniqueID stays ""
					// and the relation is added.
					if (Item != null)
					{
						sUniqueID = Item.Relation_Id.ToString();
					}
				}
				catch { }


				// Nur wenn Items ausgweählt wurde, setze die entsprechende ID. (index > -1)
				// Ansonsten bleibt je nachdem der Default-Wert 0 oder vorher gselecteter Wert.
				if (cboMeter1_Id.SelectedIndex > -1)
				{
					int.TryParse(((VELROREN.ViewModels.ItemViewModel)cboMeter1_Id.SelectedItem).UniqueId, out iMeter1ID);
				}
				if (cboMeter1b_Id.SelectedIndex > -1)
				{
					int.TryParse(((VELROREN.ViewModels.ItemViewModel)cboMeter1b_Id.SelectedItem).UniqueId, out iMeter1bID);
				}
				if (cboMeter1c_Id.SelectedIndex > -1)
				{
					int.TryParse(((VELROREN.ViewModels.ItemViewModel)cboMeter1c_Id.SelectedItem).UniqueId, out iMeter1cID);
				}
				if (cboMeter1d_Id.SelectedIndex > -1)
				{
					int.TryParse(((VELROREN.ViewModels.ItemViewModel)cboMeter1d_Id.SelectedItem).UniqueId, out iMeter1dID);
				}

				// In sum mode the second meter ids stay 0, which is what OnAppearing later reads
				// as sum.
				if (cboType.SelectedIndex != 1)
				{
					if (cboMeter2_Id.SelectedIndex > -1)
					{
						int.TryParse(((VELROREN.ViewModels.ItemViewModel)cboMeter2_Id.SelectedItem).UniqueId, out iMeter2ID);
					}
					if (cboMeter2b_Id.SelectedIndex > -1)
					{
						int.TryParse(((VELROREN.ViewModels.ItemViewModel)cboMeter2b_Id.SelectedItem).UniqueId, out iMeter2bID);
					}
					if (cboMeter2c_Id.SelectedIndex > -1)
					{
						int.TryParse(((VELROREN.ViewModels.ItemViewModel)cboMeter2c_Id.SelectedItem).UniqueId, out iMeter2cID);
					}
					if (cboMeter2d_Id.SelectedIndex > -1)
					{
						int.TryParse(((VELROREN.ViewModels.ItemViewModel)cboMeter2d_Id.SelectedItem).UniqueId, out iMeter2dID);
					}
				}



				//saving
				if (!string.IsNullOrEmpty(sUniqueID))
				{
					// Keeps the stored image path; an add passes "" instead.
					await App.ViewModel.UpdateMeterRelationAsync(Convert.ToInt32(sUniqueID),
					                                             txtTitle.Text,
					                                             txtDescription.Text,
					                                             iMeter1ID,
					                                             iMeter2ID,
					                                             iMeter1bID,
					                                             iMeter2bID,
					                                             iMeter1cID,
					                                             iMeter2cID,
					                                             iMeter1dID,
					                                             iMeter2dID,
					                                             Item.ImagePath);
				}
				else
				{
					int iID = await App.ViewModel.AddMeterRelationAsync(txtTitle.Text,
					                                                    txtDescription.Text,
					                                                    iMeter1ID,
					                                                    iMeter2ID,
					                                                    iMeter1bID,
					                                                    iMeter2bID,
					                                                    iMeter1cID,
					                                                    iMeter2cID,
					                                                    iMeter1dID,
					                                                    iMeter2dID,
					                                                    "");

					// For example, an add that returns 42 makes abbSave_Click open
					// MeterRelationPage("42", title).
					_iNewID = iID;
				}

				_bIsSaved = true;

				return true;

			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}

			return false;
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, which shows a message and focuses the
		/// offending field.
		/// </summary>
		private async Task<bool> ValidateData()
		{

			//validation
			if (string.IsNullOrEmpty(txtTitle.Text))
			{
				//"Please name this meter"
				await mdlFunctions.MsgBox("Bitte geben Sie einen Namen ein.", "", null, "MsgWarningMissingName", "", -1, -1, this, null);
				txtTitle.Focus();
				return false;
			}

			// The blank entry sits at index 0, so choosing it passes these index checks and is
			// saved as 0.
			bool bSum = cboType.SelectedIndex == 1;

			if (cboMeter1_Id.SelectedIndex < 0)
			{
				//Bitte legen Sie einen Zähler fest.
				await mdlFunctions.MsgBox("Bitte legen Sie einen Zähler fest.", "", null, "MsgWarningMeterMissing", "", -1, -1, this, null);
				cboMeter1_Id.Focus();
				return false;
			}
			// A sum needs a second first-column meter (1b); a quotient needs meter 2 instead.
			if (bSum)
			{
				if (cboMeter1b_Id.SelectedIndex < 0)
				{
					await mdlFunctions.MsgBox("Bitte legen Sie einen Zähler fest.", "", null, "MsgWarningMeterMissing", "", -1, -1, this, null);
					cboMeter1b_Id.Focus();
					return false;
				}
			}
			else if (cboMeter2_Id.SelectedIndex < 0)
			{
				//Bitte legen Sie einen Zähler fest.
				await mdlFunctions.MsgBox("Bitte legen Sie einen Zähler fest.", "", null, "MsgWarningMeterMissing", "", -1, -1, this, null);
				cboMeter2_Id.Focus();
				return false;
			}


			return true;
		}


		/// <summary>
		/// With a loaded Item, compares each field with the stored values. In add mode, any entered
		/// text or any picker selection counts as a change. Errors are reported and treated as no
		/// change.
		/// </summary>
		private bool HasChanges()
		{

			//Has changes since entering the edit page or since last save?
			try
			{

				if (Item != null)
				{
					if (txtTitle.Text != Item.Title)
					{
						return true;
					}
					// Compares each picker's SelectedValue with the stored id as a string, the
					// same form OnAppearing matches on.
					if (cboMeter1_Id.SelectedValue != Item.Meter1_Id.ToString())
					{
						return true;
					}
					if (cboMeter2_Id.SelectedValue != Item.Meter2_Id.ToString())
					{
						return true;
					}
					if (cboMeter1b_Id.SelectedValue != Item.Meter1b_Id.ToString())
					{
						return true;
					}
					if (cboMeter2b_Id.SelectedValue != Item.Meter2b_Id.ToString())
					{
						return true;
					}
					if (cboMeter1c_Id.SelectedValue != Item.Meter1c_Id.ToString())
					{
						return true;
					}
					if (cboMeter2c_Id.SelectedValue != Item.Meter2c_Id.ToString())
					{
						return true;
					}
					if (cboMeter1d_Id.SelectedValue != Item.Meter1d_Id.ToString())
					{
						return true;
					}
					if (cboMeter2d_Id.SelectedValue != Item.Meter2d_Id.ToString())
					{
						return true;
					}
					if (txtDescription.Text != Item.Description)
					{
						return true;
					}
				}
				else
				{
					// In add mode cboType is not checked, because OnAppearing always sets it to 0.
					if (!string.IsNullOrEmpty(txtTitle.Text))
					{
						return true;
					}
					if (cboMeter1_Id.SelectedIndex != -1)
					{
						return true;
					}
					if (cboMeter2_Id.SelectedIndex != -1)
					{
						return true;
					}
					if (cboMeter1b_Id.SelectedIndex != -1)
					{
						return true;
					}
					if (cboMeter2b_Id.SelectedIndex != -1)
					{
						return true;
					}
					if (cboMeter1c_Id.SelectedIndex != -1)
					{
						return true;
					}
					if (cboMeter2c_Id.SelectedIndex != -1)
					{
						return true;
					}
					if (cboMeter1d_Id.SelectedIndex != -1)
					{
						return true;
					}
					if (cboMeter2d_Id.SelectedIndex != -1)
					{
						return true;
					}
					if (!string.IsNullOrEmpty(txtDescription.Text))
					{
						return true;
					}
				}

			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}

			return false;
		}

		/// <summary>
		/// Jumps to the top of the content without animation; the scroll task is not awaited, and
		/// any exception is ignored.
		/// </summary>
		public void ScrollUp()
		{
			try
			{
				bool animated = false;

				scrContent.ScrollToAsync(0, 0, animated);
			}
			catch
			{
			}
		}
	}
}
