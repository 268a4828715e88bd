/*
 * Provides an editing page for one version of a meter: either a new version or an existing one,
 * chosen by a "version;meter" ID string passed to the constructor. OnAppearing loads the meter's
 * view model, fills the fields and decides whether Delete is offered. Saving runs ValidateData
 * first, then adds or updates the version through App.ViewModel. The back button asks before
 * discarding unsaved edits, using HasChanges and the _bIsSaved flag that every save, cancel or
 * delete path sets. OnSizeAllocated calls SetUI, which lays the date and time pickers out side by
 * side or stacked depending on page width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using Shared.ViewModels;

using Xamarin.Forms;
using VELROREN;

namespace Shared
{
    public partial class MeterVersionEditPage : ContentPage
	{
        /// <summary>
        /// Position of the edited version within DefaultViewModel.Versions, or -1 for a new
        /// version; HasChanges uses it to pick the stored values it compares the fields against.
        /// </summary>
        private int _iVersionIndex;
        /// <summary>
        /// Set once the edit is saved, cancelled or deleted, so that OnBackButtonPressed no longer
        /// asks about unsaved changes.
        /// </summary>
        private bool _bIsSaved;
        /// <summary>
        /// Holds the ID returned by AddMeterVersionAsync when a new version is saved.
        /// </summary>
        private int _iNewID;

        private ViewModels.MeterViewModel _defaultViewModel;
        /// <summary>
        /// Created on first access and kept afterwards, so OnAppearing, validation and HasChanges
        /// all work on the same loaded meter data.
        /// </summary>
        public ViewModels.MeterViewModel DefaultViewModel
        {
            get
            {
                if (_defaultViewModel == null)
                {
                    _defaultViewModel = new ViewModels.MeterViewModel();
                }
                return _defaultViewModel;
            }
        }

        /// <summary>
        /// Raw "versionNr;meterID" string from the caller; OnAppearing parses it, not the
        /// constructor.
        /// </summary>
        private string _sIDs = "";
        /// <summary>
        /// Index 0 holds the version number (0 for a new version) and index 1 the meter ID, both
        /// taken from _sIDs.
        /// </summary>
        private int[] _iUniqueID = new int[2];

        public MeterVersionEditPage (string sIDs)
		{
            try
            {
                _sIDs = sIDs;
                InitializeComponent();
                lblMeterNr.Text = mdlFunctions.Literal("Meter no.", "lblMeterNr.Text");
                lblVersionNr.Text = mdlFunctions.Literal("Version", "lblVersionNr.Text");
                lblStartQuantity.Text = mdlFunctions.Literal("Start quantity", "lblStartQuantity.Text");
                lblInstallTime.Text = mdlFunctions.Literal("Install time", "lblInstallTime.Text");
                lblMeterType.Text = mdlFunctions.Literal("Meter type", "lblMeterType.Text");
                lblDescription.Text = mdlFunctions.Literal("Description", "lblDescription.Text");

                ToolbarItems[0].Text = mdlFunctions.Literal("Save", "SYS_abbSave.Label");
                ToolbarItems[1].Text = mdlFunctions.Literal("Cancel", "SYS_abbCancel.Label");
                ToolbarItems[2].Text = mdlFunctions.Literal("Delete", "SYS_abbDelete.Label");

                // The third toolbar item, labelled Delete, is removed here; OnAppearing adds
                // abbDelete back only when the edited version may be deleted.
                ToolbarItems.RemoveAt(2);
                // In cultures whose decimal separator is a comma, typed dots are rewritten to
                // commas so the value parses with the current culture.
                if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
                {
                    txtStartQuantity.TextChanged += TxtStartQuantity_TextChanged;
                }
            }
            catch { }
		}

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Parsing happens here rather than in the constructor. A string without a second
                // part makes ids[1] throw; the inner catch then leaves iMeterID at 0 and the page
                // pops itself.
                string[] ids = _sIDs.Split(';');
                int iVersionNr = 0;

                int iMeterID = 0;

                try
                {
                    if (!int.TryParse(ids[0], out _iUniqueID[0])) _iUniqueID[0] = 0;
                    iVersionNr = _iUniqueID[0];
                    if (!int.TryParse(ids[1], out _iUniqueID[1])) _iUniqueID[1] = 0;
                    iMeterID = _iUniqueID[1];
                }
                catch { }

                if (iMeterID != 0)
                {
                    // Data is loaded only once per view model, so returning to the page does not
                    // reload it.
                    if (!DefaultViewModel.IsDataLoaded)
                        await DefaultViewModel.LoadData(iMeterID);
                    BindingContext = DefaultViewModel.Item;
                    Title = DefaultViewModel.Item.Title;

                    _iVersionIndex = -1;

                    // Version number 0 means a new version is being created.
                    if (iVersionNr == 0)
                    {
                        DateTime dInstallTime = DateTime.Now;
                        dprInstallTime.Date = DateTime.Today;
                        // Uses the current time of day with its whole seconds subtracted, so a
                        // start at 14:05:37 becomes 14:05 plus any leftover fraction of a second.
                        tprInstallTime.Time = dInstallTime.TimeOfDay.Subtract(new TimeSpan(0, 0, dInstallTime.Second));

                        // Proposes the number after the last listed version, e.g. 4 when the last
                        // one is 3; with no versions Last() throws and the field is left as it
                        // was.
                        try { txtVersionNr.Text = (DefaultViewModel.Versions.Last().VersionNr + 1).ToString(); }
                        catch { }
                        txtMeterNr.Focus();
                    }
                    else
                    {
                        txtVersionNr.Text = iVersionNr.ToString();
                        foreach (VersionItemViewModel item in DefaultViewModel.Versions)
                        {
                            // The index is advanced before each comparison, so on a match it
                            // equals the item's position in Versions.
                            _iVersionIndex += 1;
                            if (item.VersionNr == iVersionNr)
                            {
                                txtStartQuantity.Text = item.StartQuantity.ToString();
                                txtMeterNr.Text = item.MeterNr;
                                dprInstallTime.Date = item.InstallTime.Date;
                                tprInstallTime.Time = item.InstallTime.TimeOfDay;
                                break;
                            }
                        }
                        // Delete is offered only when the meter has more than one version and the
                        // edited one sits at the last position of the list.
                        if (DefaultViewModel.Versions.Count != 1)
                        {
                            if (_iVersionIndex >= DefaultViewModel.Versions.Count - 1)
                            {
                                if (!ToolbarItems.Contains(abbDelete))
                                {
                                    ToolbarItems.Add(abbDelete);
                                }
                            }
                        }
                    }

                    // The description row is hidden unless the meter already has a description.
                    if (!string.IsNullOrEmpty(DefaultViewModel.Item.Description))
                    {
                        lblDescription.IsVisible = true;
                        txtDescription.IsVisible = true;
                    }
                }
                else
                {
                    // Without a valid meter ID there is nothing to edit, so the page closes.
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex) 
            { 
                AppGlobal.ErrorHandler(ex);         
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // When there are unsaved edits, the question is asked asynchronously on the main
                // thread and true is returned at once, which stops the default back navigation
                // while the dialog is open.
                if (!_bIsSaved && HasChanges())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            List<string> responses = new List<string> { "YES", "NO" };
                            int response = await mdlFunctions.MsgBox("Wollen Sie Ihre Änderungen speichern?", "", responses, "SYS_MsgAskForSave", "", -1, -1, this);
                            // Responses are indexes into the list above: 0 is YES (save, then
                            // leave only if saving succeeded) and 1 is NO (discard and leave). Any
                            // other result keeps the page open.
                            if (response == 0)
                            {
                                if (await SaveData())
                                {
                                    await Navigation.PopAsync();
                                }
                            }
                            else if (response == 1)
                            {
                                _bIsSaved = true;
                                await Navigation.PopAsync();
                            }
                        }
                        catch { }
                    });
                    return true;
                }
            }
            catch { }
            return base.OnBackButtonPressed();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs on every size change so the picker layout follows rotation and resizing.
            SetUI();
        }

        void TxtStartQuantity_TextChanged(object sender, TextChangedEventArgs e)
        {
            try 
            {
                string newValue = e.NewTextValue;
                // A lone "." is left alone; otherwise every dot is replaced, e.g. "12.5" becomes
                // "12,5". Setting Text raises this handler again, but the new text has no dot, so
                // it stops there.
                if (newValue.Contains(".") && newValue != ".")
                {
                    txtStartQuantity.Text = newValue.Replace(".", ",");
                }
            }
            catch { }
        }

        async void abbSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The page closes only when SaveData reports success; a failed validation or save
                // keeps the user on the page.
                if (await SaveData())
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex) { AppGlobal.ErrorHandler(ex); }
        }

        async void abbCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Marks the page as handled before leaving so the edits are treated as dealt with.
                _bIsSaved = true;
                await Navigation.PopAsync();
            }
            catch (Exception ex) { AppGlobal.ErrorHandler(ex); }
        }

        async void abbDelete_Click(object sender, EventArgs e)
        {
            try
            {
                int iMeterID = 0;
                // The meter's UniqueId must parse as an integer before deletion is offered;
                // otherwise the click does nothing.
                if (int.TryParse(DefaultViewModel.Item.UniqueId, out iMeterID))
                {
                    ToolbarItem toolbarItem = (ToolbarItem)sender;
                    string sMeterName = DefaultViewModel.Item.Title;
                    // These values replace the (&01) and (&02) placeholders in the confirmation
                    // text: the version number and the meter title.
                    string[] parameters = { _iUniqueID[0].ToString(), sMeterName };
                    List<string> responses = new List<string> { "YES", "NO" };
                    int response = await mdlFunctions.MsgBox("Do you really want to delete version (&01) of meter '(&02)'?", toolbarItem.Text, responses, "MsgAskForDeleteMeterVersion", "", -1, -1, this, parameters);
                    if (response == 0)
                    {
                        // Deletes by meter ID (_iUniqueID[1]) and version number (_iUniqueID[0]);
                        // the page closes only if the deletion reports success.
                        if (await App.ViewModel.DeleteMeterVersionAsync(_iUniqueID[1], _iUniqueID[0]))
                        {
                            _bIsSaved = true;
                            await Navigation.PopAsync();
                        }
                    }
                }
            }
            catch (Exception ex) { AppGlobal.ErrorHandler(ex); }
        }

        private async Task<bool> SaveData()
        {
            try
            {
                if (!await ValidateData()) return false;

                // Conversion uses the current culture, matching the double.TryParse check in
                // ValidateData that has already accepted this text.
                double dStartQuantity = Convert.ToDouble(txtStartQuantity.Text);
                // Combines the date from the date picker with the time from the time picker into
                // one install time.
                DateTime dInstallTime = dprInstallTime.Date.Date.Add(tprInstallTime.Time);
                string sMeterNr = txtMeterNr.Text;

                // An empty meter number is stored as "0".
                if (string.IsNullOrEmpty(sMeterNr)) sMeterNr = "0";

                // A nonzero version number means an existing version, which is updated; otherwise
                // a new version is added to the meter.
                if (_iUniqueID[0] != 0)
                {
                    await App.ViewModel.UpdateMeterVersionAsync(_iUniqueID[1], _iUniqueID[0], sMeterNr, dStartQuantity, dInstallTime);
                }
                else
                {
                    _iNewID = await App.ViewModel.AddMeterVersionAsync(_iUniqueID[1], sMeterNr, dStartQuantity, dInstallTime);
                }

                _bIsSaved = true;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is reported and turned into false, so callers simply stay on the
                // page.
                AppGlobal.ErrorHandler(ex, "", true, true);
                return false;
            }
        }

        private async Task<bool> ValidateData()
        {
            DateTime dInstallTime;
            double dStartQuantity = 0;

            int iVersionNr = 0;

            // Checks run in order and stop at the first failure, which shows a message, focuses
            // the offending field and returns false.
            if (string.IsNullOrEmpty(txtStartQuantity.Text))
            {
                await mdlFunctions.MsgBox("Bitte geben Sie einen Zählerstand ein.", "", null, "MsgWarningMeterQuantityMissing", "", -1, -1, this);
                txtStartQuantity.Focus();
                return false;
            }

            if (!double.TryParse(txtStartQuantity.Text, out dStartQuantity))
            {
                await mdlFunctions.MsgBox("Bitte geben Sie eine gültige Zahl ein.", lblStartQuantity.Text, null, "SYS_MsgWarningInvalidNumber", "", -1, -1, this);
                txtStartQuantity.Focus();
                return false;
            }

            dInstallTime = dprInstallTime.Date.Date.Add(tprInstallTime.Time);

            // An unparsable version number falls back to 1, so the neighbour checks below then
            // compare against versions 0 and 2.
            if (!int.TryParse(txtVersionNr.Text, out iVersionNr)) iVersionNr = 1;

            // The install time must lie strictly between the install times of the neighbouring
            // versions: version n must come after version n-1 and before version n+1. The loop
            // stops once version n+1 has been checked.
            foreach (VersionItemViewModel item in DefaultViewModel.Versions)
            {
                if (item.VersionNr == (iVersionNr - 1))
                {
                    if (dInstallTime <= item.InstallTime)
                    {
                        string[] parameter = { item.InstallTime.ToString() };
                        await mdlFunctions.MsgBox("Der Einbauzeitpunkt muss nach dem Einbauzeitpunkt der vorherigen Zählerversion ((&01)) liegen.", lblInstallTime.Text, null, "MsgWarningInstallTimeBeforeLastVersionInstallTime", "", -1, -1, this, parameter);
                        dprInstallTime.Focus();
                        return false;
                    }
                }
                if (item.VersionNr == (iVersionNr + 1))
                {
                    if (dInstallTime >= item.InstallTime)
                    {
                        string[] parameter = { item.InstallTime.ToString() };
                        await mdlFunctions.MsgBox("Der Einbauzeitpunkt muss vor dem Einbauzeitpunkt der nachfolgenden Zählerversion ((&01)) liegen.", lblInstallTime.Text, null, "MsgWarningInstallTimeAfterNextVersionInstallTime", "", -1, -1, this, parameter);
                        dprInstallTime.Focus();
                        return false;
                    }
                    break;
                }
            }

            // A reading of the previous version taken after the new install time would fall inside
            // this version's period, so it is rejected; the latest such reading is shown in the
            // message.
            IOrderedEnumerable<ReadingItemViewModel> readings = from item in DefaultViewModel.Readings
                                                                where item.ReadingTime > dInstallTime & item.VersionNr == (iVersionNr - 1)
                                                                orderby item.ReadingTime descending
                                                                select item;

            if (readings.Count() != 0)
            {
                string[] parameter = { readings.First().ReadingTime.ToString() };
                await mdlFunctions.MsgBox("Der Einbauzeitpunkt darf nicht vor der letzten Ablesezeit der vorherigen Zählerversion ((&01)) liegen.",
                                           lblInstallTime.Text, null, "MsgWarningInstallTimeBeforeLastVersionReadingTime", "", -1, -1, this, parameter);
                dprInstallTime.Focus();
                return false;
            }

            // The remaining checks apply only to an existing version, because only it can already
            // have readings of its own.
            if (_iUniqueID[0] != 0)
            {
                // No reading of this version may precede its install time; the earliest offending
                // reading is reported.
                readings = from item in DefaultViewModel.Readings
                           where item.ReadingTime < dInstallTime & item.VersionNr == iVersionNr
                           orderby item.ReadingTime
                           select item;
                if (readings.Count() != 0)
                {
                    string[] parameter = { readings.First().ReadingTime.ToString() };
                    await mdlFunctions.MsgBox("Der Einbauzeitpunkt muss vor der Ablesezeit der ersten Zählerablesung ((&01)) liegen.", lblInstallTime.Text, null, "MsgWarningInstallTimeAfterFirstReadingTime", "", -1, -1, this, parameter);
                    dprInstallTime.Focus();
                    return false;
                }

                // For a meter counting down, the start quantity must not be below the first
                // reading of this version; e.g. a first reading of 80 rejects a start of 70.
                if (DefaultViewModel.Item.CountDesc == (int)MainViewModel.eCountDirections.Descending)
                {
                    readings = from item in DefaultViewModel.Readings
                               where item.VersionNr == iVersionNr
                               orderby item.ReadingTime
                               select item;
                    if (readings.Count() != 0)
                    {
                        if (dStartQuantity < readings.First().MeterQuantity)
                        {
                            string[] parameter = { readings.First().MeterQuantity.ToString() };
                            await mdlFunctions.MsgBox("Der Anfangsstand darf nicht niedriger sein als der Zählerstand der ersten Ablesung ((&01)).", lblStartQuantity.Text, null, "MsgWarningStartQuantityLessThanReadingQuantity", "", -1, -1, this, parameter);
                            txtStartQuantity.Focus();
                            return false;
                        }
                    }
                }
                else if (DefaultViewModel.Item.CountDesc != (int)MainViewModel.eCountDirections.Bidirectional)
                {
                    readings = from item in DefaultViewModel.Readings
                               where item.VersionNr == iVersionNr
                               orderby item.ReadingTime
                               select item;
                    if (readings.Count() != 0)
                    {
                        if (dStartQuantity > readings.First().MeterQuantity)
                        {
                            string[] parameter = { readings.First().MeterQuantity.ToString() };
                            await mdlFunctions.MsgBox("Der Anfangsstand darf nicht höher sein als der Zählerstand der ersten Ablesung ((&01)).", lblStartQuantity.Text, null, "MsgWarningStartQuantityMoreThanReadingQuantity", "", -1, -1, this, parameter);
                            txtStartQuantity.Focus();
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private bool HasChanges()
        {
            try
            {
                // For an existing version the fields are compared with the stored values. The
                // start quantity is compared as text, so "12.50" against a stored 12.5 counts as a
                // change.
                if (_iVersionIndex != -1)
                {
                    VersionItemViewModel item = DefaultViewModel.Versions[_iVersionIndex];
                    if (txtMeterNr.Text != item.MeterNr) return true;
                    if (txtStartQuantity.Text != item.StartQuantity.ToString()) return true;
                    if (item.InstallTime.Date != dprInstallTime.Date) return true;
                    if (item.InstallTime.TimeOfDay != tprInstallTime.Time) return true;
                }
                else
                {
                    // For a new version only a typed meter number or start quantity counts as a
                    // change; the prefilled date and time are not checked.
                    if (!string.IsNullOrEmpty(txtMeterNr.Text)) return true;
                    if (!String.IsNullOrEmpty(txtStartQuantity.Text)) return true;
                }
            }
            catch (Exception ex) { AppGlobal.ErrorHandler(ex); }
            return false;
        }

        private void SetUI()
        {
            try
            { 
                // At 480 units or wider, the time picker shares row 3 with the date picker, offset
                // by 135 (the date picker's 130 width plus a 5 gap). Narrower pages move it to row
                // 4 at full width.
                if (Width >= 480)
                {
                    // The WidthRequest check means the layout is reapplied only when switching
                    // between the wide and narrow arrangements, not on every size change.
                    if (dprInstallTime.WidthRequest != 130)
                    {
                        dprInstallTime.WidthRequest = 130;
                        dprInstallTime.HorizontalOptions = LayoutOptions.Start;
                        tprInstallTime.HorizontalOptions = LayoutOptions.Start;
                        tprInstallTime.WidthRequest = 95;
                        tprInstallTime.Margin = new Thickness(135, 5, 0, 0);
                        Grid.SetRow(tprInstallTime, 3);
                    }
                }
                else
                {
                    if (dprInstallTime.WidthRequest != -1)
                    {
                        dprInstallTime.WidthRequest = -1;
                        dprInstallTime.HorizontalOptions = LayoutOptions.Fill;
                        tprInstallTime.HorizontalOptions = LayoutOptions.Fill;
                        tprInstallTime.Margin = new Thickness(0, 5, 0, 0);
                        Grid.SetRow(tprInstallTime, 4);
                    }
                }
            }
            catch { }
        }
    }
}
