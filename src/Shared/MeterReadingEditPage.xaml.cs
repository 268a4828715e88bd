/*
 * A Xamarin.Forms page for creating or editing one reading of a meter. The constructor reads the
 * reading id and meter id from a "readingId;meterId" string. OnAppearing loads the meter's view
 * model and fills the fields, either with defaults for a new reading or with the stored reading.
 * Saving runs ValidateData first, then updates the reading or inserts it with a computed
 * consumption and the id of the following reading. Deleting works out the next reading and the
 * preceding quantity before it calls the app view model. OnAppearing must run before HasChanges
 * and delete, because it sets _iReadingIndex.
 */
using VELROREN;
using VELROREN.Controls;
using Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeterReadingEditPage : ContentPage
    {
        /// <summary>
        /// Raw "readingId;meterId" string from the caller; it is only split once, in the
        /// constructor.
        /// </summary>
        string _sIDs = "";
        /// <summary>
        /// Zero-based position of the edited reading in DefaultViewModel.Readings, set by
        /// OnAppearing. HasChanges and abbDelete_Click index Readings with it.
        /// </summary>
        int _iReadingIndex;
        /// <summary>
        /// Set after a save, a cancel or a "No" answer, so OnBackButtonPressed no longer asks
        /// whether to save.
        /// </summary>
        bool _bIsSaved;
        /// <summary>
        /// User setting read in the constructor; when true, OnAppearing switches the flashlight on
        /// for a new reading.
        /// </summary>
        bool _bFlashlight;
        /// <summary>
        /// Records that OnAppearing tried to switch the flashlight on, so OnDisappearing only
        /// switches it off in that case.
        /// </summary>
        bool _bIsFlashlightOn;
        /// <summary>
        /// Id returned by AddMeterReadingAsync; only a value above zero increments the trial
        /// readings counter.
        /// </summary>
        int _iNewID;
        /// <summary>
        /// Index 0 holds the reading id (0 means a new reading) and index 1 holds the meter id.
        /// SaveData, ValidateData and delete use this array, while OnAppearing uses the copies in
        /// _iMeterReading_ID and _iMeter_ID.
        /// </summary>
        int[] _iUniqueID = new int[2];
        int _iMeterReading_ID;
        int _iMeter_ID;

        /// <summary>
        /// Created on first access and then reused. It supplies Item, Readings, Versions and the
        /// IsDataLoaded flag that every other method reads.
        /// </summary>
        public MeterViewModel DefaultViewModel => _defaultViewModel ?? (_defaultViewModel = new MeterViewModel());
        private MeterViewModel _defaultViewModel;

        /// <summary>
        /// Example: "0;12" opens a new reading for meter 12, and "57;12" edits reading 57 of meter
        /// 12. A part that is not a number becomes 0. Without a ';', split[1] throws inside the
        /// inner try, so the meter id stays 0 and OnAppearing closes the page.
        /// </summary>
        public MeterReadingEditPage (string sIDs)
		{
            try
            {
                _sIDs = sIDs;
                this.InitializeComponent();
                try
                {
                    string[] split = _sIDs.Split(new Char[] { ';' });
                    if (!Int32.TryParse(split[0], out _iUniqueID[0])) { _iUniqueID[0] = 0; }
                    _iMeterReading_ID = _iUniqueID[0];
                    if (!Int32.TryParse(split[1], out _iUniqueID[1])) { _iUniqueID[1] = 0; }
                    _iMeter_ID = _iUniqueID[1];
                }
                catch { }
                if (_iMeterReading_ID == 0) { if (this.ToolbarItems.Contains(abbDelete)) { this.ToolbarItems.Remove(abbDelete); } }
                lblMeterReading.Text = mdlFunctions.Literal("Meter reading", "lblMeterReading.Text");
                lblMeterQuantity.Text = mdlFunctions.Literal("Meter quantity", "lblMeterQuantity.Text");
                lblReadingTime.Text = mdlFunctions.Literal("Reading time", "lblReadingTime.Text");
                lblMeterType.Text = mdlFunctions.Literal("Meter type", "lblMeterType.Text");
                lblMeterNr.Text = mdlFunctions.Literal("Meter no.", "lblMeterNr.Text");
                lblVersionNr.Text = mdlFunctions.Literal("Version", "lblVersionNr.Text");
                lblDescription.Text = mdlFunctions.Literal("Description", "lblDescription.Text");
                lblCreatedTime.Text = mdlFunctions.Literal("Created", "lblCreatedTime.Text");

                // Toolbar items are addressed by position (0 save, 1 cancel, 2 delete), so their
                // order in the XAML must stay the same.
                this.ToolbarItems[0].Text = mdlFunctions.Literal("Save", "SYS_abbSave.Label");
                this.ToolbarItems[1].Text = mdlFunctions.Literal("Cancel", "SYS_abbCancel.Label");
                if (this.ToolbarItems.Count > 2) { this.ToolbarItems[2].Text = mdlFunctions.Literal("Delete", "SYS_abbDelete.Label"); }

                // The setting is turned into a string and parsed back; any value other than a
                // boolean text leaves _bFlashlight false.
                bool.TryParse(AppGlobal.getRoamingSetting("bFlashlight", false).ToString(), out _bFlashlight);
                if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
                {
                    txtMeterQuantity.TextChanged += TxtMeterQuantity_TextChanged;
                }
            }
            catch { }
        }


        /// <summary>
        /// Runs on every appearance. The data is loaded only once, but the fields are filled again
        /// each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // A meter id of 0 means the constructor could not read one, so the else branch
                // closes the page.
                if (_iMeter_ID != 0)
                {
                    if (!this.DefaultViewModel.IsDataLoaded) { await this.DefaultViewModel.LoadData(_iMeter_ID); }
                    this.BindingContext = this.DefaultViewModel.Item;
                    this.Title = this.DefaultViewModel.Item.Title;
                    // Starts at -1 because the loop increments before comparing. A match on the
                    // third reading leaves the index at 2.
                    _iReadingIndex = -1;
                    if (_iMeterReading_ID == 0) // new reading record
                    {
                        DateTime dtNow = DateTime.Now; // localtime
                        this.txtCreatedTime.Text = dtNow.ToString();
                        this.dprReadingTime.Date = DateTime.Today;
                        // Drops the seconds and their fractions so the stored time matches what the
                        // TimePicker can show. For example, 14:07:38.512 becomes 14:07:00.
                        this.tprReadingTime.Time = new TimeSpan(dtNow.Hour, dtNow.Minute, 0);
                        try
                        {
                            // A new reading is prefilled with the version and meter number of the
                            // last entry in Versions. If Versions is empty, Last() throws and the
                            // catch leaves both fields empty.
                            this.txtVersionNr.Text = this.DefaultViewModel.Versions.Last().VersionNr.ToString();
                            this.txtMeterNr.Text = this.DefaultViewModel.Versions.Last().MeterNr.ToString();
                        }
                        catch { }
                        this.txtMeterQuantity.Focus();
                        if (_bFlashlight) // turn on the flashlight?
                        {
                            try
                            {
                                _bIsFlashlightOn = true;
                                await Flashlight.TurnOnAsync();
                            }
                            catch { }
                        }
                    }
                    else // show meter reading data
                    {
                        // Walks Readings until it finds the reading with the requested id and
                        // copies its stored values into the controls.
                        foreach (ReadingItemViewModel item in this.DefaultViewModel.Readings)
                        {
                            _iReadingIndex = _iReadingIndex + 1;
                            if (item.MeterReading_Id == _iMeterReading_ID)
                            {
                                this.txtMeterQuantity.Text = item.MeterQuantity.ToString();
                                this.txtCreatedTime.Text = item.CREATED_TIME.ToString();
                                this.dprReadingTime.Date = item.ReadingTime.Date;
                                this.tprReadingTime.Time = item.ReadingTime.TimeOfDay;
                                try
                                {
                                    this.txtVersionNr.Text = item.VersionNr.ToString();
                                    // The meter number is not stored on the reading, so it is
                                    // taken from the version with the same VersionNr.
                                    foreach (VersionItemViewModel zaehler in this.DefaultViewModel.Versions)
                                    {
                                        if (zaehler.VersionNr == item.VersionNr)
                                        {
                                            this.txtMeterNr.Text = zaehler.MeterNr.ToString();
                                            break;
                                        }
                                    }
                                }
                                catch { }
                                break;
                            }
                        }
                    }
                    // The description label and field stay hidden unless the meter has a non-empty
                    // description.
                    if (!string.IsNullOrEmpty(this.DefaultViewModel.Item.Description)) { this.lblDescription.IsVisible = true; this.txtDescription.IsVisible = true; }
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex) { AppGlobal.ErrorHandler(ex); } // will be handled here because awaited
        }


        /// <summary>
        /// The TurnOffAsync call is not awaited, so the page does not wait for it to finish.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try { if (_bIsFlashlightOn) { Flashlight.TurnOffAsync(); } }
            catch { }
        }


        /// <summary>
        /// With unsaved changes, it returns true to stop the default back navigation and asks the
        /// question later on the main thread. Otherwise the base behaviour applies.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // if data has been changed, ask, if the entry should be saved
            try
            {
                if (!_bIsSaved && HasChanges())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // BeginInvokeOnMainThread is needed because of the MsbBox on a Navigation operation
                        try
                        {

                            // The result is the index of the chosen button: 0 for YES, 1 for NO.
                            int iResult = await mdlFunctions.MsgBox("Wollen Sie Ihre Änderungen speichern?", "", new List<string> { "YES", "NO" }, "SYS_MsgAskForSave", "", -1, -1, this);
                            switch (iResult)
                            {
                                case 0: // Yes
                                    // The page closes only when SaveData returns true; after a
                                    // validation message the user stays on the page to correct the
                                    // input.
                                    if (await SaveData()) { await Navigation.PopAsync(); }
                                    break;
                                case 1: // No
                                    // Marks the page as handled, so discarding the changes does
                                    // not trigger the save question again.
                                    _bIsSaved = true;
                                    await Navigation.PopAsync();
                                    break;
                                default: // method SaveData() has shown its own messages
                                    break;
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

        /// <summary>
        /// Every size change re-runs SetUI, which switches the date and time pickers between
        /// side-by-side and stacked layout.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            // fabulous: OnSizeAllocated is called each time, the orientation changes
            base.OnSizeAllocated(width, height);
            this.SetUI();
        }

        /// <summary>
        /// Example: "3.7" becomes "3,7". Setting Text raises TextChanged again, and that second
        /// pass finds no dot and stops. A lone "." is left alone.
        /// </summary>
        private void TxtMeterQuantity_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string sNewValue = e.NewTextValue;
                if (sNewValue.Contains(".") && sNewValue != ".") { this.txtMeterQuantity.Text = sNewValue.Replace(".", ","); }
            }
            catch { }
        }

        private async void abbSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The page closes only after a successful save; SaveData reports validation
                // failures and errors itself.
                if (await SaveData()) { await Navigation.PopAsync(); }
            }
            catch (Exception ex) { AppGlobal.ErrorHandler(ex); }
        }

        private async void abbCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Discards the edits: setting the flag before popping keeps the save question from
                // appearing.
                _bIsSaved = true;
                await Navigation.PopAsync();
            }
            catch (Exception ex) { AppGlobal.ErrorHandler(ex); }
        }

        /// <summary>
        /// Before deleting, it finds the next later reading of the same version and the quantity
        /// that precedes the deleted one. It passes both to DeleteMeterReadingAsync together with
        /// the reading id. Example: readings 100, 150 and 180 in time order; deleting 150 gives the
        /// next id of the 180 reading and a previous quantity of 100.
        /// </summary>
        async void abbDelete_Click(object sender, EventArgs e)
        {
            try
            {
                int iMeter_Id;
                // Nothing happens unless the meter's UniqueId parses as an integer.
                if (Int32.TryParse(this.DefaultViewModel.Item.UniqueId, out iMeter_Id))
                {
                    var tbsender = (ToolbarItem)sender;
                    string strQuantity = this.txtMeterQuantity.Text;
                    // The quantity text and meter title are passed after the page and match the
                    // (&01) and (&02) markers in the message.
                    int iResult = await mdlFunctions.MsgBox("Do you really want to delete this reading (quantity (&01)) of meter '(&02)'?", tbsender.Text,
                        new List<string> { "YES", "NO" }, "MsgAskForDeleteMeterReading", "", -1, -1, this, strQuantity, this.DefaultViewModel.Item.Title);
                    if (iResult == 0)
                    {
                        // to initialize saved foreground data
                        int iNextMeterReading_Id = 0;
                        int iVersionNr = 0;
                        double dPrevMeterQuantity = 0;

                        // is it save to delete it?
                        if (!Int32.TryParse(this.txtVersionNr.Text, out iVersionNr)) { iVersionNr = 1; }
                        // The stored time of this reading, not the one edited in the pickers.
                        DateTime dReadingTime = this.DefaultViewModel.Readings[_iReadingIndex].ReadingTime;
                        var listItems = this.DefaultViewModel.Readings.Where(item => (item.ReadingTime > dReadingTime) & (item.VersionNr == iVersionNr)).OrderBy(item => item.ReadingTime);
                        // If no later reading exists in this version, both the next id and the
                        // previous quantity stay 0.
                        if (listItems.Count() != 0)
                        {
                            iNextMeterReading_Id = listItems.First().MeterReading_Id;
                            listItems = this.DefaultViewModel.Readings.Where(item => (item.ReadingTime < dReadingTime) & (item.VersionNr == iVersionNr)).OrderByDescending(item => item.ReadingTime);
                            // With no earlier reading in the version, the previous quantity is the
                            // version's StartQuantity.
                            if (listItems.Count() == 0)
                            {
                                foreach (VersionItemViewModel zaehler in this.DefaultViewModel.Versions)
                                {
                                    if (zaehler.VersionNr == iVersionNr)
                                    {
                                        dPrevMeterQuantity = zaehler.StartQuantity;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                dPrevMeterQuantity = listItems.First().MeterQuantity;
                            }
                        }

                        // delete item from database
                        if (await App.ViewModel.DeleteMeterReadingAsync(_iUniqueID[0], iNextMeterReading_Id, dPrevMeterQuantity))
                        {
                            _bIsSaved = true;
                            await Navigation.PopAsync();
                        }
                    }
                }
            }
            catch (Exception ex) { AppGlobal.ErrorHandler(ex); }
        }

        async void abbTesseract_Click(object sender, EventArgs e)
        {
            try
            {
            }
            finally
            {
                ((Button)sender).IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns false when validation fails or an exception reaches the catch (after
        /// AppGlobal.ErrorHandler). It returns true after an update or insert and sets _bIsSaved.
        /// </summary>
        async Task<bool> SaveData()
        {
            try
            {
                if (!await ValidateData()) { return false; }
                DateTime dReadingTime;
                int iVersionNr = 1;
                // Uses the current culture like the TryParse in ValidateData, so text that passed
                // validation parses here too.
                double dMeterQuantity = Convert.ToDouble(txtMeterQuantity.Text);
                int iCountDesc;
                int iNextMeterReading_Id;
                double dConsumption;

                // Date.Date drops any time part of the picker date before the picker time is
                // added. A date plus 14:07 gives that day at 14:07:00.
                dReadingTime = this.dprReadingTime.Date.Date.Add(this.tprReadingTime.Time);// -> DateTime
                iCountDesc = this.DefaultViewModel.Item.CountDesc;
                iNextMeterReading_Id = 0;
                dConsumption = 0;

                // An existing reading keeps the version number shown in txtVersionNr (1 if
                // unreadable). It is not derived again from the edited time.
                if (_iUniqueID[0] != 0)
                {
                    // update
                    if (!Int32.TryParse(this.txtVersionNr.Text, out iVersionNr)) { iVersionNr = 1; }
                    await App.ViewModel.UpdateMeterReadingAsync(_iUniqueID[0], _iUniqueID[1], iVersionNr, dMeterQuantity, dReadingTime, iCountDesc);
                }
                else
                {
                    // new meter reading

                    // find the version number
                    for (int i = this.DefaultViewModel.Versions.Count() - 1; i >= 0; i--)
                    {
                        if (this.DefaultViewModel.Versions.ElementAt(i).InstallTime < dReadingTime)
                        {
                            iVersionNr = this.DefaultViewModel.Versions.ElementAt(i).VersionNr;
                            break;
                        }
                    }

                    // prepare the consumption value, search for meterreading before dReadingTime (same meter version)
                    var listItems = this.DefaultViewModel.Readings.Where(item => (item.ReadingTime < dReadingTime) & (item.VersionNr == iVersionNr) & (item.MeterReading_Id != _iUniqueID[0])).OrderByDescending(item => item.ReadingTime);
                    // Example: previous reading 150 and new quantity 180 give a consumption of 30.
                    // Without a previous reading and with a start quantity of 100, it gives 80.
                    if (listItems.Count() == 0)
                    {
                        foreach (VersionItemViewModel zaehler in this.DefaultViewModel.Versions)
                        {
                            if (zaehler.VersionNr == iVersionNr)
                            {
                                dConsumption = dMeterQuantity - zaehler.StartQuantity;
                                break;
                            }
                        }

                    }
                    else
                    {
                        dConsumption = dMeterQuantity - listItems.First().MeterQuantity;
                    }

                    // prepare the next MeterReading_Id -> is there already a value after, that needs to be updated, too
                    listItems = this.DefaultViewModel.Readings.Where(item => (item.ReadingTime > dReadingTime) & (item.VersionNr == iVersionNr) & (item.MeterReading_Id != _iUniqueID[0])).OrderBy(item => item.ReadingTime);
                    // Stays 0 when no later reading of this version exists.
                    if (listItems.Count() != 0)
                    {
                        iNextMeterReading_Id = listItems.First().MeterReading_Id;
                    }

                    // insert new zaehlerstand
                    _iNewID = await App.ViewModel.AddMeterReadingAsync(_iUniqueID[1], iVersionNr, dMeterQuantity, dReadingTime, dConsumption, iNextMeterReading_Id, iCountDesc);

                    // Trial users count their new readings; other users feed the review counter
                    // instead.
                    if (App.IsTrial)
                    {
                        if (_iNewID > 0) { App.IncrementTrialCounter("iReadingsCnt"); }
                    }
                    else
                    {
                        CheckReviewRequest();
                    }
                }

                _bIsSaved = true;
                return true;
            }
            catch (Exception ex) { AppGlobal.ErrorHandler(ex); return false; }
        }

        /// <summary>
        /// Runs the checks in order: quantity present, quantity numeric, reading time unique,
        /// reading time within its version, quantity within its neighbours. The first failure shows
        /// a message, focuses the field and returns false.
        /// </summary>
        async Task<bool> ValidateData()
        {
            double dMeterQuantity = 0;
            DateTime dReadingTime = new DateTime();
            int iVersionNr = 0;

            // Check for completeness and data type
            if (string.IsNullOrEmpty(this.txtMeterQuantity.Text))
            {
                await mdlFunctions.MsgBox("Bitte geben Sie einen Zählerstand ein.", "", null, "MsgWarningMeterQuantityMissing", "", -1, -1, this);
                this.txtMeterQuantity.Focus();
                return false;
            }
            // Parses with the current culture, which is why the comma replacement in
            // TxtMeterQuantity_TextChanged matters.
            if (!Double.TryParse(this.txtMeterQuantity.Text, out dMeterQuantity))
            {
                await mdlFunctions.MsgBox("Bitte geben Sie eine gültige Zahl ein.", this.lblMeterQuantity.Text, null, "SYS_MsgWarningInvalidNumber", "", -1, -1, this);
                this.txtMeterQuantity.Focus();
                return false;
            }
            dReadingTime = this.dprReadingTime.Date.Date.Add(this.tprReadingTime.Time);// -> DateTime
            if (!Int32.TryParse(this.txtVersionNr.Text, out iVersionNr)) { iVersionNr = 1; }

            // Check for uniqueness
            foreach (ReadingItemViewModel item in this.DefaultViewModel.Readings)
            {
                // Uniqueness is checked against all readings of the meter, whatever their version,
                // and the reading under edit is excluded.
                if ((item.ReadingTime == dReadingTime) & (item.MeterReading_Id != _iUniqueID[0]))
                {
                    await mdlFunctions.MsgBox("Es gibt bereits eine Zählerablesung mit dieser Ablesezeit. Bitte ändern Sie die Angaben.", this.lblReadingTime.Text, null, "MsgWarningReadingDuplicate", "", -1, -1, this);
                    this.dprReadingTime.Focus();
                    return false;
                }
            }

            // Check for reading time (whether insert or update)
            if (_iUniqueID[0] != 0)
            {
                // Update: reading time should not be earlier than installation time or after version change 
                foreach (VersionItemViewModel version in this.DefaultViewModel.Versions)
                {
                    // For the reading's own version, the time must be after its install time. For
                    // the next version (VersionNr + 1), the time must not be after that version's
                    // install time. continue keeps the own version from being tested as the next
                    // one.
                    if (version.VersionNr == iVersionNr)
                    {
                        if (dReadingTime <= version.InstallTime)
                        {
                            await mdlFunctions.MsgBox("Die Ablesezeit darf nicht vor dem Einbauzeitpunkt ((&01)) liegen.", this.lblReadingTime.Text,
                                null, "MsgWarningReadingTimeBeforeInstallTime", "", -1, -1, this, version.InstallTime.ToString());
                            this.dprReadingTime.Focus();
                            return false;
                        }
                        continue;
                    }
                    if (version.VersionNr == iVersionNr + 1)
                    {
                        if (dReadingTime > version.InstallTime)
                        {
                            await mdlFunctions.MsgBox("Die Ablesezeit muss vor dem Zeitpunkt des Zählerwechsels ((&01)) liegen.", this.lblReadingTime.Text,
                                null, "MsgWarningReadingTimeAfterVersionChange", "", -1, -1, this, version.InstallTime.ToString());
                            this.dprReadingTime.Focus();
                            return false;
                        }
                        break;
                    }
                }
            }
            else
            {
                // Insert: reading time should not be earlier than installation time of the first meter
                if (dReadingTime <= this.DefaultViewModel.Versions.First().InstallTime)
                {
                    await mdlFunctions.MsgBox("Die Ablesezeit darf nicht vor dem Einbauzeitpunkt ((&01)) liegen.", this.lblReadingTime.Text,
                        null, "MsgWarningReadingTimeBeforeInstallTime", "", -1, -1, this, this.DefaultViewModel.Versions.First().InstallTime.ToString());
                    this.dprReadingTime.Focus();
                    return false;
                }
                // Get version number
                for (int i = this.DefaultViewModel.Versions.Count() - 1; i >= 0; i--)
                {
                    if (this.DefaultViewModel.Versions.ElementAt(i).InstallTime < dReadingTime)
                    {
                        iVersionNr = this.DefaultViewModel.Versions.ElementAt(i).VersionNr;
                        break;
                    }
                }
            }

            // Check for meterquantity value
            if (this.DefaultViewModel.Item.CountDesc == (int)MainViewModel.eCountDirections.Descending)
            {
                // descending counter

                // check with first previous meter reading of that version
                var listItems = this.DefaultViewModel.Readings.Where(item => (item.ReadingTime < dReadingTime) & (item.VersionNr == iVersionNr) & (item.MeterReading_Id != _iUniqueID[0])).OrderByDescending(item => item.ReadingTime);
                // Example: previous reading 500 and next reading 420 allow any quantity from 420
                // to 500; without a previous reading, the upper bound is the version's
                // StartQuantity.
                if (listItems.Count() == 0)
                {
                    // no previous meter reading exists -> check with version start value
                    foreach (VersionItemViewModel version in this.DefaultViewModel.Versions)
                    {
                        if (version.VersionNr == iVersionNr)
                        {
                            if (dMeterQuantity > version.StartQuantity)
                            {
                                await mdlFunctions.MsgBox("Der Zählerstand darf nicht höher sein als der Anfangsstand ((&01)).", this.lblMeterQuantity.Text,
                                    null, "MsgWarningMeterQuantityMoreThanStart", "", -1, -1, this, version.StartQuantity.ToString());
                                this.txtMeterQuantity.Focus();
                                return false;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    if (dMeterQuantity > listItems.First().MeterQuantity)
                    {
                        await mdlFunctions.MsgBox("Der Zählerstand darf nicht höher sein als bei der vorherigen Ablesung ((&01)).", this.lblMeterQuantity.Text,
                            null, "MsgWarningMeterQuantityMoreThanPrevious", "", -1, -1, this, listItems.First().MeterQuantity.ToString());
                        this.txtMeterQuantity.Focus();
                        return false;
                    }
                }

                // additionaly, also in case of a descending counter, check for next meter reading -> meter quantity is only allowed to be smaller in between readings
                listItems = this.DefaultViewModel.Readings.Where(item => (item.ReadingTime > dReadingTime) & (item.VersionNr == iVersionNr) & (item.MeterReading_Id != _iUniqueID[0])).OrderBy(item => item.ReadingTime);
                if (listItems.Count() != 0)
                {
                    if (dMeterQuantity < listItems.First().MeterQuantity)
                    {
                        await mdlFunctions.MsgBox("Der Zählerstand darf nicht niedriger sein als bei der nachfolgenden Ablesung ((&01)).", this.lblMeterQuantity.Text,
                            null, "MsgWarningMeterQuantityLessThanNext", "", -1, -1, this, listItems.First().MeterQuantity.ToString());
                        this.txtMeterQuantity.Focus();
                        return false;
                    }
                }

            }
            else if (this.DefaultViewModel.Item.CountDesc != (int)MainViewModel.eCountDirections.Bidirectional)
            {
                // ascending counter
                // check with first previous meter reading of that version
                var listItems = this.DefaultViewModel.Readings.Where(item => (item.ReadingTime < dReadingTime) & (item.VersionNr == iVersionNr) & (item.MeterReading_Id != _iUniqueID[0])).OrderByDescending(item => item.ReadingTime);
                if (listItems.Count() == 0)
                {
                    // no previous meter reading exists -> check with version start value
                    foreach (VersionItemViewModel version in this.DefaultViewModel.Versions)
                    {
                        if (version.VersionNr == iVersionNr)
                        {
                            if (dMeterQuantity < version.StartQuantity)
                            {
                                await mdlFunctions.MsgBox("Der Zählerstand darf nicht niedriger sein als beim Einbau des Zählers ((&01)).", this.lblMeterQuantity.Text,
                                    null, "MsgWarningMeterQuantityLessThanStart", "", -1, -1, this, version.StartQuantity.ToString());
                                this.txtMeterQuantity.Focus();
                                return false;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    if (dMeterQuantity < listItems.First().MeterQuantity)
                    {
                        await mdlFunctions.MsgBox("Der Zählerstand darf nicht niedriger sein als bei der vorherigen Ablesung ((&01)).", this.lblMeterQuantity.Text,
                            null, "MsgWarningMeterQuantityLessThanPrevious", "", -1, -1, this, listItems.First().MeterQuantity.ToString());
                        this.txtMeterQuantity.Focus();
                        return false;
                    }
                }

                // additionaly check for next meter reading -> meter quantity is not allowed to be higher than the next reading
                listItems = this.DefaultViewModel.Readings.Where(item => (item.ReadingTime > dReadingTime) & (item.VersionNr == iVersionNr) & (item.MeterReading_Id != _iUniqueID[0])).OrderBy(item => item.ReadingTime);
                if (listItems.Count() != 0)
                {
                    if (dMeterQuantity > listItems.First().MeterQuantity)
                    {
                        await mdlFunctions.MsgBox("Der Zählerstand darf nicht höher sein als bei der nachfolgenden Ablesung ((&01)).", this.lblMeterQuantity.Text,
                            null, "MsgWarningMeterQuantityMoreThanNext", "", -1, -1, this, listItems.First().MeterQuantity.ToString());
                        this.txtMeterQuantity.Focus();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// An existing reading counts as changed when its quantity text or the date or time in the
        /// pickers differs from the stored one. A new reading counts as changed once any quantity
        /// is typed.
        /// </summary>
        bool HasChanges()
        {
            try
            {
                if (_iUniqueID[0] != 0)
                {
                    ReadingItemViewModel item = this.DefaultViewModel.Readings[_iReadingIndex];
                    double dMeterQuantity = item.MeterQuantity;
                    // The stored quantity is compared as text, so "12,50" against a stored 12.5
                    // ("12,5") counts as a change.
                    if (dMeterQuantity.ToString() != this.txtMeterQuantity.Text) { return true; }
                    if (item.ReadingTime.Date != this.dprReadingTime.Date) { return true; }
                    if (item.ReadingTime.TimeOfDay != this.tprReadingTime.Time) { return true; }
                }
                else
                {
                    if (!string.IsNullOrEmpty(this.txtMeterQuantity.Text)) { return true; }
                }
            }
            catch (Exception ex)
            {
                // An exception is reported and the page is treated as unchanged, so the back
                // navigation goes ahead.
                AppGlobal.ErrorHandler(ex);
            }
            return false;
        }

        private void SetUI()
        {
            // In landscape (wenn Page breiter als orginal phone breite (480) -> cut het line break between date and time and show both nearby
            // In portrait restore original positions

            // fabulous: OnSizeAllocated is called each time, the orientation changes
            try
            {
                // WidthRequest doubles as a marker of the layout already applied, so repeated size
                // events with the same orientation change nothing.
                if (this.Width >= 480)
                {
                    // landscape
                    if (this.dprReadingTime.WidthRequest != 130)
                    {
                        this.dprReadingTime.WidthRequest = 130;
                        this.dprReadingTime.HorizontalOptions = LayoutOptions.Start;
                        this.tprReadingTime.HorizontalOptions = LayoutOptions.Start;
                        this.tprReadingTime.WidthRequest = 95;
                        // The left margin of 135 places the time picker just right of the 130-wide
                        // date picker in the same grid row.
                        this.tprReadingTime.Margin = new Thickness(135, 5, 0, 0);
                        Grid.SetRow(this.tprReadingTime, 1);
                    }
                }
                else
                {
                    // portrait
                    if (this.dprReadingTime.WidthRequest != -1)
                    {
                        this.dprReadingTime.WidthRequest = -1;
                        this.dprReadingTime.HorizontalOptions = LayoutOptions.Fill;
                        this.tprReadingTime.HorizontalOptions = LayoutOptions.Fill;
                        this.tprReadingTime.Margin = new Thickness(0, 5, 0, 0);
                        // In portrait the time picker goes back to its own row below the date, at
                        // full width.
                        Grid.SetRow(this.tprReadingTime, 2);
                    }
                }
            }
            // ignore errors
            catch { }
        }

        /// <summary>
        /// Keeps a persistent counter in Preferences that grows with each new non-trial reading.
        /// The review is requested only when the counter reaches exactly 5, so it happens once.
        /// </summary>
        private void CheckReviewRequest()
        {
            try
            {
                int iCnt = Preferences.Get("UsageCounter", 0);
                iCnt = iCnt + 1;
                if (iCnt == 5)
                {
                    Plugin.StoreReview.CrossStoreReview.Current.RequestReview(false);
                }
                Preferences.Set("UsageCounter", iCnt);
            }
            catch { }
        }

    }
}
