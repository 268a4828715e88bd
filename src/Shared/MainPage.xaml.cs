/*
 * Shows the app's meters and meter groups as a flattened tree in lstTreeView and offers toolbar
 * actions to open, chart, add, back up, export and import them. OnAppearing loads the view-model
 * data once, rebuilds Source from the visible top-level TopicFlat items and lets ExpandTree and
 * CollapseTree insert or remove each group's children directly after their parent. The selected
 * row decides ShowCommandEnabled and ReportCommandEnabled, and their setters make the two commands
 * re-query CanExecute. The license state, checked on appearing and on App.LicenseChanged, decides
 * the title's trial suffix and whether the store or backup items sit in the toolbar. Most handlers
 * send exceptions to AppGlobal.ErrorHandler, and some discard them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using VELROREN;
using Shared.ViewModels;
using Android.Widget;
using System.Diagnostics;
using System.Linq.Expressions;
using Xamarin.Essentials;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;
using Android.Content;
using Android.OS;
using Android.Net;
using System.Runtime.InteropServices;

namespace Shared
{
	public partial class MainPage
	{
		#region Commands

		/// <summary>
		/// Both commands are created in the constructor; their CanExecute delegates only read the
		/// matching Enabled flag.
		/// </summary>
		private ICommand _reportCommand;
		public ICommand ReportCommand => _reportCommand;

		private ICommand _showCommand;
		public ICommand ShowCommand => _showCommand;

		private bool _reportCommandEnabled;
		/// <summary>
		/// The setter casts _reportCommand to Command, so the command must exist before this
		/// property is first changed; the constructor creates it before anything sets the flag.
		/// </summary>
		public bool ReportCommandEnabled
		{
			get
			{
				return _reportCommandEnabled;
			}
			set
			{
				// Only a real change re-queries CanExecute and raises PropertyChanged, so repeated
				// assignments of the same value cost nothing.
				if (_reportCommandEnabled != value)
				{
					_reportCommandEnabled = value;
					((Command)_reportCommand).ChangeCanExecute();
					OnPropertyChanged("ReportCommandEnabled");
				}
			}
		}

		private bool _showCommandEnabled;
		/// <summary>
		/// Works like ReportCommandEnabled, but for _showCommand.
		/// </summary>
		public bool ShowCommandEnabled
		{
			get
			{
				return _showCommandEnabled;
			}
			set
			{
				if (_showCommandEnabled != value)
				{
					_showCommandEnabled = value;
					((Command)_showCommand).ChangeCanExecute();
					OnPropertyChanged("ShowCommandEnabled");
				}
			}
		}
		#endregion Commands

		#region Source

		TopicFlat _selectedItem = null;
		public TopicFlat SelectedItem
		{
			get => _selectedItem;
			set
			{
				if (_selectedItem != value)
				{
					_selectedItem = value;
					OnPropertyChanged("SelectedItem");
				}
			}
		}

		ObservableCollection<TopicFlat> _source;
		/// <summary>
		/// Created lazily, so OnAppearing, ExpandTree and CollapseTree can use Source without a
		/// null check.
		/// </summary>
		public ObservableCollection<TopicFlat> Source
		{
			get
			{
				if (_source == null)
				{
					_source = new ObservableCollection<TopicFlat>();
				}

				return _source;
			}
			set
			{
				_source = value;
				OnPropertyChanged("_source");
			}
		}

		#endregion Source

		#region Konstruktoren
		/// <summary>
		/// Any exception while the page is built is swallowed, so a failed label lookup leaves the
		/// page without those texts instead of stopping navigation.
		/// </summary>
		public MainPage()
		{
			try
			{
				InitializeComponent();

				// The flag is cleared before the await, which makes CanExecute false, so a second
				// tap during navigation cannot start abbShow_Click again; it is set back once the
				// handler finishes.
				_showCommand = new Command(async () =>
					{
						ShowCommandEnabled = false;
						await abbShow_Click(abbShow, new EventArgs());
						ShowCommandEnabled = true;
					}, () => ShowCommandEnabled);

				_reportCommand = new Command(async () =>
					{
						ReportCommandEnabled = false;
						await abbReports_Click(abbReports, new EventArgs());
						ReportCommandEnabled = true;
					}, () => ReportCommandEnabled);

				// Texte
				Title = AppGlobal.Name();
				abbAdd.Text = mdlFunctions.Literal("Add", "LitAddMeter");
				abbShow.Text = mdlFunctions.Literal("Show", "SYS_abbShow.Label");
				abbReports.Text = mdlFunctions.Literal("Reports", "abbReports.Label");

				// Settings
				mnuSettings.Text = mdlFunctions.Literal("Settings", "SYS_abbSettings.Label");

				mnuStore.Text = mdlFunctions.Literal("Buy app", "SYS_abbBuyFullVersion.Label");
				mnuSaveBackup.Text = mdlFunctions.Literal("Backup", "SYS_abbSaveBackup.Label");
				mnuLoadBackup.Text = mdlFunctions.Literal("Restore", "SYS_abbLoadBackup.Label");
				mnuExport.Text = mdlFunctions.Literal("Export", "abbExport.Label");
				mnuImportReadings.Text = mdlFunctions.Literal("Import readings", "abbImportReadings.Label");
				mnuRelations.Text = mdlFunctions.Literal("Relations", "LitRelations");

				// LicenseChanged Event
				App.LicenseChanged += new LicenseChangedEventHandler(LicenseChanged);
				// mnuMore is taken out of the toolbar each time the page is constructed.
				if (ToolbarItems.Contains(mnuMore))
				{
					ToolbarItems.Remove(mnuMore);
				}
			}
			catch
			{

			}
		}
 
		#endregion Konstruktoren

		#region EventHandler
		/// <summary>
		/// Both commands start disabled because Source is rebuilt below and no row is selected yet;
		/// lstTreeView_ItemSelected enables them again.
		/// </summary>
		protected override async void OnAppearing()
		{
			try
			{
				base.OnAppearing();

				ShowCommandEnabled = false;
				ReportCommandEnabled = false;

				if (string.IsNullOrEmpty(Title))
				{
					Title = AppGlobal.Name();
				}

				SetApplicationBar();

				if (!App.ViewModel.IsDataLoaded)
				{
					await App.ViewModel.LoadData();
				}

				// BindingContext = null
				BindingContext = null;

				// Source
				IEnumerable<TopicFlat> hds = App.ViewModel.TopicsFlat.Where(t => t.IsVisible == true && t.Group_ID == 0);
				// Only visible items with Group_ID 0 are added here; children of expanded groups
				// are inserted by ExpandTree right after their parent.
				Source.Clear();
				int index = 0;
				// index starts at 0 but ExpandTree resets it to the group's own position in
				// Source, so its value between iterations does not matter.
				foreach (TopicFlat tf in hds)
				{
					Source.Add(tf);
					if (tf.IsGroup == true)
					{
						if (tf.IsExpanded == true)
						{
							ExpandTree(tf, ref index);
						}
						else
						{
							CollapseTree(tf);
						}
					}
				}

				// BindingContext = this
				BindingContext = this;
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
			finally
			{
				// Runs in finally, so the list replaces the splash image even when loading fails.
				lstTreeView.IsVisible = true;
				imgSplash.IsVisible = false;
			}
		}

		/// <summary>
		/// Re-runs SetUI on every size change, e.g. after a rotation, so the Add button's placement
		/// follows the new width.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			try
			{
				base.OnSizeAllocated(width, height);
				SetUI();
			}
			catch
			{

			}
		}

		/// <summary>
		/// The tapped arrow image's BindingContext is the row's TopicFlat; a group toggles its
		/// expansion, any other row becomes the list selection.
		/// </summary>
		private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
		{
			try
			{
				Image img = (Image)sender;
				TopicFlat tf = (TopicFlat)img.BindingContext;
				int index = 0;
				if (tf.IsGroup == true)
				{
					if (tf.IsExpanded == true)
					{
						// IsExpanded must be false before CollapseTree, because CollapseTree
						// copies the parent's IsExpanded into each removed child's IsVisible.
						tf.IsExpanded = false;
						tf.ArrowImagePath = MainViewModel.ArrowImagePathCollapsed;
						CollapseTree(tf);
					}
					else
					{
						// Set to true first for the same reason: ExpandTree copies tf.IsExpanded
						// into each inserted child's IsVisible.
						tf.IsExpanded = true;
						tf.ArrowImagePath = MainViewModel.ArrowImagePathExpanded;
						ExpandTree(tf, ref index);
					}
					img.Source = tf.ArrowImagePath;
				}
				else
				{
					lstTreeView.SelectedItem = tf;
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		/// <summary>
		/// Only meter rows open the reading editor; in trial mode App.CheckTrialCounter with key
		/// "iReadingsCnt" and limit 10 can stop it. For a meter with ID 7 the page receives "0;7".
		/// </summary>
		private async void OnAddReadingTapped(object sender, EventArgs args)
		{
			try
			{
				Image img = (Image)sender;
				TopicFlat tf = (TopicFlat)img.BindingContext;
				if (tf.IsGroup == false)
				{
					if (App.IsTrial == true)
					{
						if ((await App.CheckTrialCounter("iReadingsCnt", 10)) == false)
						{
							return;
						}
					}

					await Navigation.PushAsync(new MeterReadingEditPage("0;" + tf.ID.ToString()));
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}
		#endregion EventHandler

		#region Lizenz

		/// <summary>
		/// LicenseChanged event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LicenseChanged(object sender, LicenseChangedEventArgs e)
		{
			// Subscribed in the constructor through App.LicenseChanged; rerunning
			// SetApplicationBar updates the title and toolbar for the new license state.
			try
			{
				SetApplicationBar();
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		/// <summary>
		/// Setzt das Ampassungen im Titel.
		/// </summary>
		private void SetApplicationBar()
		{
			try
			{
				string sTrial = " (" + mdlFunctions.Literal("Trial", "SYS_LitTrialVersion") + ")";
				if (App.IsTrial == true)
				{
					// Removing the suffix before appending keeps exactly one copy, so repeated
					// calls turn "X (Trial)" into "X (Trial)" again rather than "X (Trial)
					// (Trial)".
					Title = Title.Replace(sTrial, "") + sTrial;

					// Buttons

					// Backup
					try
					{
						if (ToolbarItems.Contains(mnuLoadBackup))
						{
							ToolbarItems.Remove(mnuLoadBackup);
						}

						if (ToolbarItems.Contains(mnuSaveBackup))
						{
							ToolbarItems.Remove(mnuSaveBackup);
						}
					}
					catch
					{
					}

					// Store
					if (!ToolbarItems.Contains(mnuStore))
					{
						// Insert at position 4 throws if the toolbar has fewer than 4 items; the
						// outer catch then discards it silently.
						ToolbarItems.Insert(4, mnuStore);
					}
				}
				else
				{
					// The suffix is only present when the app was in trial before, so the backup
					// items are put back only on a switch from trial to full; otherwise only the
					// store item is removed.
					if (Title.Contains(sTrial))
					{
						Title = Title.Replace(sTrial, "");

						// Buttons

						// Store
						if (ToolbarItems.Contains(mnuStore)) 
						{
							ToolbarItems.Remove(mnuStore);
						}

						// Backup
						if (!ToolbarItems.Contains(mnuSaveBackup))
						{
							ToolbarItems.Insert(4, mnuSaveBackup);
						}

						if (!ToolbarItems.Contains(mnuLoadBackup))
						{
							ToolbarItems.Insert(5, mnuLoadBackup);
						}
					}
					else
					{
						// Store
						if (ToolbarItems.Contains(mnuStore))
						{
							ToolbarItems.Remove(mnuStore);
						}
					}
				}
			}
			catch
			{
			}
		}
		#endregion Lizenz

		private void lstTreeView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				// Both a cleared selection and a selection no longer in Source (e.g. a row removed
				// by a collapse) disable Show and Reports and show the disabled icons.
				if (e.SelectedItem == null)
				{
					ShowCommandEnabled = false;
					ReportCommandEnabled = false;
					abbShow.Text = mdlFunctions.Literal("Show", "SYS_abbShow.Label");
					abbShow.IconImageSource = "appbar_book_open_text_disabled.png";
					abbReports.IconImageSource = "appbar_graph_line_disabled.png";
				}
				else if (Source.Contains(e.SelectedItem) == false)
				{
					ShowCommandEnabled = false;
					ReportCommandEnabled = false;
					abbShow.Text = mdlFunctions.Literal("Show", "SYS_abbShow.Label");
					abbShow.IconImageSource = "appbar_book_open_text_disabled.png";
					abbReports.IconImageSource = "appbar_graph_line_disabled.png";
				}
				else
				{
					TopicFlat t = (TopicFlat)e.SelectedItem;
					// A group can only be edited, so Show is relabelled Edit and Reports stays
					// off; a meter enables both.
					if (t.IsGroup == true)
					{
						ShowCommandEnabled = true;
						ReportCommandEnabled = false;
						abbShow.Text = mdlFunctions.Literal("Edit", "SYS_abbEdit.Label");
						abbShow.IconImageSource = "ic_edit_white.png";
						abbReports.IconImageSource = "appbar_graph_line_disabled.png";
					}
					else
					{
						ShowCommandEnabled = true;
						ReportCommandEnabled = true;
						abbShow.Text = mdlFunctions.Literal("Show", "SYS_abbShow.Label");
						abbShow.IconImageSource = "appbar_book_open_text.png";
						abbReports.IconImageSource = "appbar_graph_line.png";
					}
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		#region abb

		/// <summary>
		/// An empty string is passed to MeterMasterEditPage, unlike the edit pages below, which get
		/// an item ID.
		/// </summary>
		private async void abbAdd_Click(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new MeterMasterEditPage(""));
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		/// <summary>
		/// Returns Task so the Show command can await it; nothing happens when no row is selected.
		/// </summary>
		private async Task abbShow_Click(object sender, EventArgs e)
		{
			try
			{
				if (lstTreeView.SelectedItem != null)
				{
					TopicFlat tf = (TopicFlat)lstTreeView.SelectedItem;
					if (tf.IsGroup == true)
					{
						await Navigation.PushAsync(new MeterGroupEditPage(tf.ID.ToString()));
					}
					else
					{
						await Navigation.PushAsync(new MeterReadingsPage(tf.ID.ToString()));
					}
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		/// <summary>
		/// Opens the chart for the selected item's ID; the Reports command is only enabled for
		/// non-group rows by lstTreeView_ItemSelected.
		/// </summary>
		private async Task abbReports_Click(object sender, EventArgs e)
		{
			try
			{
				if (lstTreeView.SelectedItem != null)
				{
					TopicFlat tf = (TopicFlat)lstTreeView.SelectedItem;
					await Navigation.PushAsync(new MeterReadingChartPage(tf.ID.ToString()));
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}
		#endregion abb

		#region mnu

		private async void mnuMore_Click(object sender, EventArgs e)
		{
		}

		private async void mnuSaveBackup_Click(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new CreateBackupPage());
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		private async void mnuLoadBackup_Click(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new LoadBackupPage());
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		private async void mnuExport_Click(object sender, EventArgs e)
		{
			try
			{
				// Spaces become underscores and ä, ö, ü become ae, oe, ue, followed by a
				// yyyyMMdd_HHmmss timestamp and ".csv".
				string uniqueFileName = AppGlobal.Name().Replace(" ", "_").Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue") + "_" + 
					DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv";

				// A null or empty export list ends the method without writing a file or showing a
				// message.
				var list = await App.ViewModel.GetExportCollection();
				if (list != null)
				{
					if (list.Count > 0)
					{
						var status = await AppGlobal.CheckAndRequestStorageWritePermission();

						// Write permission is OK
						if (status == true)
						{
							string path = System.IO.Path.Combine(AppGlobal.localFolder.FullName, uniqueFileName);

							// The false argument overwrites instead of appending, and each list
							// entry is written as one line.
							using (var stream = new StreamWriter(path, false, Encoding.UTF8))
							{
								foreach (string line in list)
								{
									await stream.WriteLineAsync(line);
								}
							}
							string sSharePath;
							if (AppGlobal.CopyToPublicDirectory(uniqueFileName, out sSharePath, "", true) == true)
							{
								string sMsgInformation = mdlFunctions.Literal("Datei wurde erstellt und in Dokumente-Ordner kopiert: ((&01)).", "SYS_MsgInfoFileCreated", "", new string[] { uniqueFileName });
								Toast.MakeText(global::Android.App.Application.Context, sMsgInformation, ToastLength.Long).Show();
							}
							else
							{
								// Only when the public copy fails does the local path get stored
								// in sSharePath, and that variable then holds the file to share;
								// after a successful copy it holds what CopyToPublicDirectory
								// wrote.
								sSharePath = path;
							}
							try
							{
								// File path here
								Android.Net.Uri fileuri;
								// From Android 7 (Nougat) on, the share URI comes from a
								// FileProvider whose authority is the package name plus
								// ".fileprovider"; older versions use a plain file URI.
								if (Build.VERSION.SdkInt >= BuildVersionCodes.Nougat)
								{
									fileuri = AndroidX.Core.Content.FileProvider.GetUriForFile(global::Android.App.Application.Context, global::Android.App.Application.Context.PackageName + ".fileprovider", new Java.IO.File(sSharePath));
								}
								else
								{
									fileuri = Android.Net.Uri.FromFile(new Java.IO.File(sSharePath));
								}
								// The chooser lets the user pick an app that receives the CSV
								// through ExtraStream; if no activity is found, only the stack
								// trace is printed.
								Intent intent = new Intent(Intent.ActionSend);
								intent.SetDataAndType(fileuri, "text/csv");
								intent.PutExtra(Intent.ExtraStream, fileuri);
								Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(Intent.CreateChooser(intent, "Send to"));
							}
							catch (ActivityNotFoundException e2)
							{
								e2.PrintStackTrace();
							}
						}
						else
						{
							// Ends the export when storage write permission is refused, after the
							// file name has been built but before any file is written.
							await DisplayAlert("Storage Denied", "Can not continue, try again.", "OK");
							return;
						}
					}
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		/// <summary>
		/// The user first picks a meter in a modal page; awaiting PageClosedTask waits until that
		/// page closes, and a SelectedUniqueId that is not an integer ends the import.
		/// </summary>
		private async void mnuImportReadings_Click(object sender, EventArgs e)
		{
			try
			{
				int iID = 0;
				MeterSelectPage selectPage = new MeterSelectPage();

				await Navigation.PushModalAsync(selectPage);
				await selectPage.PageClosedTask;

				if (int.TryParse(selectPage.SelectedUniqueId, out iID) )
				{
#pragma warning disable CA1416 // Plattformkompatibilität überprüfen
					var result = await FilePicker.PickAsync();
#pragma warning restore CA1416 // Plattformkompatibilität überprüfen
					// A null result means the file picker was cancelled.
					if (result != null)
					{
						// The lines go into the static MainViewModel.ImportReadings, replacing any
						// earlier import, before MeterReadingImportPage is opened with the meter
						// ID.
						MainViewModel.ImportReadings = new ObservableCollection<string>();
						try
						{
							using (StreamReader sr = new StreamReader(result.FullPath))
							{

								// Peek returns -1 at end of stream, so every line, empty ones
								// included, is added.
								while (sr.Peek() >= 0)
								{
									MainViewModel.ImportReadings.Add(sr.ReadLine());
								}
							}
							await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new MeterReadingImportPage(iID.ToString()));
						}
						catch
						{
							// Any failure while reading or navigating shows the same "File not
							// found" toast.
							string sMessage = mdlFunctions.Literal("File not found", "SYS_MsgErrorFileNotFound_Title");
							Toast.MakeText(global::Android.App.Application.Context, sMessage, ToastLength.Long).Show();
						}
					}
				}
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		private async void mnuRelations_Click(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new MeterRelationsPage());
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		private void mnuStore_Click(object sender, EventArgs e)
		{
			try
			{
				App.ShowMarketPlace();
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		private async void mnuSettings_Click(object sender, EventArgs e)
		{
			try
			{
				// Exceptions from the settings page are discarded without a message.
				await App.ShowSettings(sender, e);
			}
			catch
			{

			}
		}
		#endregion mnu

		#region Treeview

		/// <summary>
		/// Inserts tf's children after tf and recurses into expanded children, so index always
		/// points at the last inserted row. Example: Source [A, B], A has a1 (expanded, child x)
		/// and a2: a1 goes to 1, x to 2, a2 to 3, giving [A, a1, x, a2, B].
		/// </summary>
		private void ExpandTree(TopicFlat tf, ref int index)
		{
			IEnumerable<TopicFlat> hds = App.ViewModel.TopicsFlat.Where(t => t.Group_ID == tf.ID);
			ObservableCollection<TopicFlat> list = this.Source;
			index = list.IndexOf(tf);
			foreach (TopicFlat t in hds)
			{
				t.IsVisible = tf.IsExpanded;
				index = index + 1;
				// A child already in the list is not inserted again, but index still advances as
				// if it sat at that position.
				if (list.Contains(t) == false)
				{
					list.Insert(index, t);
				}
				if (t.IsExpanded == true)
				{
					ExpandTree(t, ref index);
				}
			}
		}

		/// <summary>
		/// Runs backwards, so RemoveAt never shifts indices still to be visited; a non-group tf
		/// removes nothing.
		/// </summary>
		private void CollapseTree(TopicFlat tf)
		{
			ObservableCollection<TopicFlat> list = this.Source;
			for (int index = list.Count() - 1; index >= 0; index--)
			{
				try
				{
					if (tf.IsGroup == true)
					{
						if (list[index].Group_ID == tf.ID)
						{
							list[index].IsVisible = tf.IsExpanded;
							// A child's descendants sit after it, so removing them first leaves
							// list[index] pointing at the same child; they take the child's own
							// IsExpanded as their visibility.
							CollapseTree(list[index]);
							if (list[index] == lstTreeView.SelectedItem)
							{
								// Clears the selection before the selected row is removed, so
								// lstTreeView does not keep a row that is gone from Source.
								lstTreeView.SelectedItem = null;
							}
							list.RemoveAt(index);
						}
					}
				}
				catch
				{
				}
			}
		}
		#endregion Treeview

		#region UI

		/// <summary>
		/// Ändert die Anordnung der Symbolleiste je nach Breite.
		/// </summary>
		private void SetUI()
		{
			try
			{
				// Below 440 units of width the Add button moves to the secondary (overflow)
				// toolbar.
				if (Width < 440)
				{
					abbAdd.Order = ToolbarItemOrder.Secondary;
				}
				else
				{
					abbAdd.Order = ToolbarItemOrder.Primary;
				}
			}
			catch
			{
			}
		}
		#endregion UI
	}
}
