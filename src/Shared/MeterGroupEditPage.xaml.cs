/*
 * Lets the user edit an existing meter group or create a new one: its name, description, parent
 * group and picture. The constructor treats an ID that parses as an integer as an existing group
 * and any other ID as a new one, and adjusts the toolbar to match. OnAppearing loads the view
 * model and fills the parent picker, then preselects the current parent. Choosing picker entry 1
 * opens a nested page of this type for a new group, which reports through the local setting
 * "MeterGroup_IsAdded" whether it added one. SaveData validates the input, then updates or adds
 * the group and removes a replaced image file, and OnBackButtonPressed uses HasChanges to offer
 * saving before leaving.
 */
namespace Shared
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Shared.ViewModels;
    using VELROREN;
    using VELROREN.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

    public partial class MeterGroupEditPage : ContentPage
    {
        #region Private members

        /// <summary>
        /// Text ID of the edited group; when it does not parse as an integer (for example the ""
        /// passed by cboGroup_SelectionChanged) the page creates a new group.
        /// </summary>
        private string _sUniqueID;
        /// <summary>
        /// Image path shown and saved; it is kept across reappearances, so OnAppearing copies the
        /// group's path only while this is still empty.
        /// </summary>
        private string _sImagePath;
        /// <summary>
        /// Set once the edit is finished (saved, cancelled, deleted or discarded), so the back
        /// button no longer asks about saving.
        /// </summary>
        private bool   _bIsSaved = false;
        /// <summary>
        /// ID returned by AddMeterGroupAsync; zero is treated as "nothing added" when writing
        /// MeterGroup_IsAdded.
        /// </summary>
        private int    _iNewID = 0;
        /// <summary>
        /// Set when picker entry 1 is chosen; the next OnAppearing rebinds the picker, reselects a
        /// parent and then clears it.
        /// </summary>
        private bool   _bNewGroupSelected;
        /// <summary>
        /// True while OnAppearing fills and preselects the picker, so selection changes made by
        /// code do not open the new-group page.
        /// </summary>
        private bool   _bDontSynchronize = false;
        /// <summary>
        /// Set after the image page closes; the OnAppearing that follows skips reloading once, so
        /// the picked image and unsaved edits are not overwritten.
        /// </summary>
        private bool   _bImageSelected = false;
        /// <summary>
        /// Blocks a second image page while one is open; OnAppearing releases it.
        /// </summary>
        private bool   _bLoadImageLocked = false;

        #endregion

        #region Constructors

        public MeterGroupEditPage(string sUniqueID)
        {
            try
            {
                int g;
                _sUniqueID = sUniqueID;

                InitializeComponent();

                // Texte zuweisen
                lblTitle.Text = mdlFunctions.Literal("Group name", "lblGroupName.Text");
                lblMeterGroup.Text = mdlFunctions.Literal("Related group", "lblRelatedGroup.Text");
                lblDescription.Text = mdlFunctions.Literal("Description", "lblDescription.Text");

                this.abbSave.Text = mdlFunctions.Literal("Save", "SYS_abbSave.Label");
                this.abbCancel.Text = mdlFunctions.Literal("Cancel", "SYS_abbCancel.Label");
                this.abbLoadImage.Text = mdlFunctions.Literal("Set picture", "SYS_abbLoadImage.Label");
                this.abbDelete.Text = mdlFunctions.Literal("Delete", "SYS_abbDelete.Label");

                // A non-numeric ID means a new group: the picture button moves to the primary
                // toolbar ahead of Save and Cancel, and Delete is removed because nothing exists
                // yet to delete.
                if (int.TryParse(_sUniqueID, out g) == false)
                {
                    this.abbLoadImage.Order = ToolbarItemOrder.Primary;
                    this.abbLoadImage.Priority = 1;
                    this.abbSave.Priority = 2;
                    this.abbCancel.Priority = 3;
                    this.ToolbarItems.Remove(abbDelete);
                }
                else
                {
                    this.abbLoadImage.IconImageSource = "appbar_image_black.png";
                }
            }
            catch { }

        }

        #endregion

        #region Events

        /// <summary>
        /// Runs on first display and again whenever a pushed or modal page closes, so it must
        /// rebuild the picker from current view-model data each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _bLoadImageLocked = false;

            // Return from the image page: the flag is consumed here so only this one appearance is
            // skipped.
            if (_bImageSelected)
            {
                _bImageSelected = false;
                return;
            }

            try
            {
                int i;
                ItemViewModel groupItem = null;

                ObservableCollection<ItemViewModel> groups, tempGroups;

                _bDontSynchronize = true;

                if (App.ViewModel.IsDataLoaded == false)
                {
                    await App.ViewModel.LoadData();
                }

                // Clearing the binding first forces the picker to rebind, so it sees a group just
                // added on the nested page.
                if (_bNewGroupSelected)
                    cboGroup.BindingContext = null;

                cboGroup.BindingContext = App.ViewModel;

                if (int.TryParse(_sUniqueID, out i))
                {
                    // Finds the edited group by ID; First throws if it is missing, which the outer
                    // catch passes to ErrorHandler.
                    groups = new ObservableCollection<ItemViewModel>(from g in App.ViewModel.Groups
                                                                     where g.UniqueId == _sUniqueID
                                                                     select g);

                    groupItem = groups.First();
                    this.BindingContext = groupItem;

                    // The group title replaces the "(&01)" placeholder in the localized title.
                    this.Title = mdlFunctions.Literal("(&01) ändern", "SYS_LitUpdateSomething", null, new string[] { groupItem.Title });

                    if (string.IsNullOrEmpty(_sImagePath))
                    {
                        _sImagePath = groupItem.ImagePath;
                    }

                    // Candidate parents are all other groups; the group itself is excluded and its
                    // descendants are removed next, so a group cannot become its own ancestor.
                    groups = new ObservableCollection<ItemViewModel>(from g in App.ViewModel.Groups where g.UniqueId != _sUniqueID select g);
                    tempGroups = new ObservableCollection<ItemViewModel>();

                    foreach (var g in groups)
                    {
                        tempGroups.Add(g);
                    }

                    RemoveChildGroups(ref tempGroups, App.ViewModel.GetTopicById(Convert.ToInt32(_sUniqueID), true));

                    // Resetting ItemsSource to null first makes the picker rebuild its items from
                    // the new list.
                    cboGroup.ItemsSource = null;
                    cboGroup.ItemsSource = tempGroups;

                    if (! _bNewGroupSelected)
                    {
                        try
                        {
                            // Content holds the parent's ID; "0" means no parent, shown by entry
                            // 0.
                            if (groupItem.Content == "0")
                            {
                                if (cboGroup.Items.Count > 0)
                                    cboGroup.SelectedIndex = 0;
                            }
                            else
                            {
                                foreach (ItemViewModel gr in cboGroup.ItemsSource)
                                {
                                    if (gr.UniqueId == groupItem.Content)
                                    {
                                        cboGroup.SelectedItem = gr;
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // If matching the parent fails, the picker falls back to entry 0
                            // rather than keeping no selection.
                            if (cboGroup.Items.Count > 0)
                                cboGroup.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    // A new group may take any existing group as parent, so the full list is
                    // offered.
                    cboGroup.ItemsSource = null;
                    cboGroup.ItemsSource = App.ViewModel.Groups;

                    if (cboGroup.Items.Count > 0)
                        cboGroup.SelectedIndex = 0;

                    this.Title = mdlFunctions.Literal("Gruppe erfassen", "LitAddGroup");

                    txtTitle.Focus();
                }

                if (string.IsNullOrEmpty(_sImagePath))
                {
                    _sImagePath = VELROREN.Data.MainDataSource.DefaultGroupImagePath;
                }

                imgImagePath.Source = _sImagePath;

                // Back from the nested new-group page: either select the group just added or
                // restore the previous selection.
                if (_bNewGroupSelected)
                {
                    try
                    {
                        bool bUpdate = false;

                        // The nested page's SaveData writes true here only when AddMeterGroupAsync
                        // returned a nonzero ID; cboGroup_SelectionChanged writes false before
                        // opening it, so a cancelled nested page leaves false.
                        bool.TryParse(VELROREN.AppGlobal.getLocalSetting("MeterGroup_IsAdded", false).ToString(), out bUpdate);

                        if (bUpdate)
                        {
                            // The group whose ID equals GetMaxGroup_ID's result is selected as the
                            // new parent.
                            int iMaxGroupID = await App.ViewModel.GetMaxGroup_ID();

                            foreach (ItemViewModel gr in cboGroup.ItemsSource)
                            {
                                if (gr.UniqueId == iMaxGroupID.ToString())
                                {
                                    cboGroup.SelectedItem = gr;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // No group was added: reset from entry 1 to entry 0, then restore the
                            // stored parent if the edited group has one.
                            cboGroup.SelectedIndex = 0;

                            if (groupItem != null)
                            {
                                if (groupItem.Content != "0")
                                {
                                    foreach (ItemViewModel gr in cboGroup.ItemsSource)
                                    {
                                        if (gr.UniqueId == groupItem.Content)
                                        {
                                            cboGroup.SelectedItem = gr;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    { }
                    finally
                    {
                        _bNewGroupSelected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }
            finally
            {
                // Cleared in finally so later user selections are handled even after an error.
                _bDontSynchronize = false;
            }
        }

        /// <summary>
        /// Returning true cancels the default back navigation while the asynchronous save dialog
        /// runs on the main thread; the dialog then pops the page itself if needed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (! _bIsSaved)
                {
                    if (HasChanges())
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                // The result is the index of the pressed button: 0 is YES, 1 is
                                // NO; any other result leaves the page open.
                                int iRc = await mdlFunctions.MsgBox("Wollen Sie Ihre Änderungen speichern?", "", new List<string>() { "YES", "NO" }, "SYS_MsgAskForSave", "", -1, -1, this, null);

                                if (iRc == 0)
                                {
                                    // The page is popped only after a successful save, so failed
                                    // validation keeps the user on the page.
                                    if (await SaveData())
                                    {
                                        // Hier wieder schliessen!!
                                        await Navigation.PopAsync();
                                    }
                                }
                                else
                                {
                                    if (iRc == 1)
                                    {
                                        // Choosing NO discards the edits, so the page is marked
                                        // finished before popping.
                                        _bIsSaved = true;
                                        await Navigation.PopAsync();
                                    }
                                }
                            }
                            catch { }
                        });

                        return true;
                    }
                }
            }
            catch { }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Entry 1 of the picker stands for "new group", so choosing it opens a nested page instead
        /// of picking a parent.
        /// </summary>
        async void cboGroup_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                bool bIsNewGroup = false;

                if (_bDontSynchronize == false)
                {
                    if (cboGroup.SelectedIndex == 1) // neue Gruppe
                    {
                        _bNewGroupSelected = true;
                        bIsNewGroup = true;
                    }
                }

                if (bIsNewGroup)
                {
                    // Reset first, so the next OnAppearing can tell whether the nested page
                    // actually added a group.
                    AppGlobal.setLocalSetting("MeterGroup_IsAdded", false);
                    // An empty ID makes the nested page run in new-group mode.
                    await Navigation.PushAsync(new MeterGroupEditPage(""));
                }
            }
            catch(Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }
        }


        /// <summary>
        /// Tapping the picture does the same as the picture toolbar button.
        /// </summary>
        void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            try
            {
                abbLoadImage_Click(sender, new EventArgs());
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }
        }

        async void abbSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (await SaveData())
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }
        }
        /// <summary>
        /// Leaves without saving; the flag marks the edit as finished, as a save would.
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
                AppGlobal.ErrorHandler(ex);
            }
        }

        /// <summary>
        /// Opens the image page modally and waits for PageClosedTask before reading its result.
        /// </summary>
        async void abbLoadImage_Click(object sender, EventArgs e)
        {
            try
            {
                if (_bLoadImageLocked)
                    return;

                _bLoadImageLocked = true;

                ImageSelectPage imgPage = new ImageSelectPage(_sImagePath);

                await this.Navigation.PushModalAsync(imgPage);
                await imgPage.PageClosedTask;

                // Set before the empty-result check, so the reappearance caused by closing the
                // modal page skips reloading even when nothing was chosen.
                _bImageSelected = true;

                string sNewImagePath = imgPage.SelectedImagePath;

                // An empty result means the user closed the image page without choosing.
                if (sNewImagePath == "")
                    return;

                switch (sNewImagePath)
                {
                    // "<Delete>" removes the picture by going back to the default group image.
                    case "<Delete>":
                        _sImagePath = VELROREN.Data.MainDataSource.DefaultGroupImagePath;
                        break;
                    default:
                        _sImagePath = sNewImagePath;
                        break;
                }

                if (string.IsNullOrEmpty(_sImagePath))
                {
                    imgImagePath.Source = VELROREN.Data.MainDataSource.DefaultGroupImagePath;
                }
                else
                {
                    imgImagePath.Source = _sImagePath;
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }
        }

        /// <summary>
        /// Only acts on an existing group whose ID is numeric; the group is removed only if the
        /// user answers YES (button 0) and DeleteMeterGroupAsync reports success.
        /// </summary>
        async void abbDelete_Click(object sender, EventArgs e)
        {
            try
            {
                int id;

                ItemViewModel groupItem = (ItemViewModel)BindingContext;

                if (int.TryParse(groupItem.UniqueId, out id))
                {
                    ToolbarItem tbi = (ToolbarItem)sender;
                    string sTitle = groupItem.Title;

                    int i = await mdlFunctions.MsgBox("Do you really want to delete group '(&01)'", tbi.Text, new List<string>() { "YES", "NO" }, "MsgAskForDeleteMeterGroup", "", -1, -1, this, new string[] { sTitle });

                    if (i == 0)
                    {
                        if (await App.ViewModel.DeleteMeterGroupAsync(groupItem))
                        {
                            _bIsSaved = true;
                            await this.Navigation.PopAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }
        }

        #endregion


        #region Procedures

        /// <summary>
        /// Validates, then updates or adds the group, then removes the replaced image file; returns
        /// true only when all of this got past the save step without an exception.
        /// </summary>
        private async Task<bool> SaveData()
        {
            try
            {
                if (await ValidateData() == false)
                {
                    return false;
                }

                string gr_up_id = "";
                int iParentID = 0;

                string sOldImagePath = "";

                try
                {
                    // A new group has no bound item, so gr_up_id stays "" and the add branch below
                    // is taken.
                    ItemViewModel groupItem = (ItemViewModel)this.BindingContext;

                    if (groupItem != null)
                    {
                        gr_up_id = groupItem.UniqueId;
                        sOldImagePath = groupItem.ImagePath;
                    }
                }
                catch { }

                if (cboGroup.SelectedIndex > 1) // darf nicht -1 oder 0 oder 1 (empty, none, new) sein
                {
                    // iParentID stays 0 (no parent) unless a real group is selected; for example,
                    // entry 3 with UniqueId "12" gives 12, and a non-numeric ID also leaves 0.
                    int.TryParse(((ItemViewModel)cboGroup.SelectedItem).UniqueId, out iParentID);
                }

                // Wurde die Gruppe nicht neu angelegt?
                if (! string.IsNullOrEmpty(gr_up_id))
                {
                    // Update
                    await App.ViewModel.UpdateMeterGroupAsync(Convert.ToInt32(gr_up_id), iParentID, txtTitle.Text, txtDescription.Text, _sImagePath);
                }
                else
                {
                    // Neu
                    _iNewID = await App.ViewModel.AddMeterGroupAsync(txtTitle.Text, txtDescription.Text, iParentID, _sImagePath);

                    // Lets an outer edit page, if this one was opened from it, select the new
                    // group when it reappears.
                    AppGlobal.setLocalSetting("MeterGroup_IsAdded", (_iNewID != 0));
                }

                // For a new group sOldImagePath is empty, so no file is deleted.
                if (!string.IsNullOrEmpty(sOldImagePath))
                {
                    // Altes Bild löschen (ausser es ist ein freigegebenes Bild bzw. das selbe Bild
                    // wurde wieder gewählt)

                    if (sOldImagePath != VELROREN.Data.MainDataSource.DefaultGroupImagePath &&
                        sOldImagePath != _sImagePath)
                    {
                        try
                        {
                            // A failed delete of the old file is ignored, so the save still counts
                            // as successful.
                            await App.ViewModel.DeleteFileAsync(sOldImagePath);
                        }
                        catch { }
                    }
                }

                _bIsSaved = true;

                return true;
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Rejects an empty name and any name equal to another group's title; for a new group
        /// _sUniqueID is "", so every existing group is compared.
        /// </summary>
        private async Task<bool> ValidateData()
        {
            // Prüfen ob Daten ok sind

            if (string.IsNullOrEmpty(txtTitle.Text))
            {
                await mdlFunctions.MsgBox("Bitte geben Sie einen Namen ein.", "", null, "MsgWarningGroupNameMissing", "", -1, -1, this, null);
                txtTitle.Focus();
                return false;
            }

            // The title comparison is exact and case-sensitive: with a group "Water", the name
            // "water" is accepted but "Water" is rejected.
            if (App.ViewModel.Groups.Where(g => g.Title == txtTitle.Text & g.UniqueId != this._sUniqueID).Count() > 0)
            {
                await mdlFunctions.MsgBox("A group named '(&01)' already exists. Please choose a different name.", "Input is invalid", null, "MsgWarningGroupNameExists", "", -1, -1, this, new string[] { txtTitle.Text });
                txtTitle.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the form with the bound group, or for a new group with empty defaults; returns
        /// false if the check itself throws.
        /// </summary>
        private bool HasChanges()
        {
            try
            {
                if (BindingContext != null)
                {
                    ItemViewModel item = (ItemViewModel)BindingContext;

                    if (txtTitle.Text != item.Title) return true;
                    if (txtDescription.Text != item.Description) return true;
                    if (_sImagePath != item.ImagePath) return true;

                    // Indexes above 1 are real groups; index 0 (no parent) counts as changed only
                    // when the group had a parent.
                    if (cboGroup.SelectedIndex > 1)
                    {
                        if (((ItemViewModel)cboGroup.SelectedItem).UniqueId != item.Content) return true;
                    }
                    else
                    {
                        // Entry 1 (new group) is not treated as a change of parent.
                        if (cboGroup.SelectedIndex == 1) return false;
                        if (item.Content != "0") return true;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(txtTitle.Text)) return true;
                    if (!string.IsNullOrEmpty(txtDescription.Text)) return true;

                    // The default image counts as "no picture", so keeping it is not a change.
                    if  (!string.IsNullOrEmpty(_sImagePath) &&
                        _sImagePath != VELROREN.Data.MainDataSource.DefaultGroupImagePath)
                        return true;

                    if (cboGroup.SelectedIndex > 1) return true;
                    if (cboGroup.SelectedIndex == 1) return false;  // neue Gruppe gewählt
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }

            return false;
        }

        /// <summary>
        /// Entfernt die Childs des Parents aus der zu übergebenen Liste
        /// </summary>
        /// <param name="groups">Collection mit Gruppen</param>
        /// <param name="tParent">Der Parent</param>
        private void RemoveChildGroups(ref ObservableCollection<ItemViewModel> groups, Topic tParent)
        {
            // Walks the topic tree below tParent depth-first, removing each child group from the
            // list and then descending into it; topics that are not groups are neither removed nor
            // searched.
            foreach (Topic t in tParent.ChildTopics)
            {
                if (t.IsGroup)
                {
                    if (t.Group_ID == tParent.ID)
                    {
                        foreach (ItemViewModel gr in groups)
                        {
                            if (gr.UniqueId == t.ID.ToString())
                            {
                                groups.Remove(gr);
                                // Leaving the loop right after Remove is required, because
                                // continuing to enumerate a collection that was just modified
                                // would throw.
                                break;
                            }
                        }
                    }

                    RemoveChildGroups(ref groups, t);
                }
            }
        }

        #endregion
    }
}
