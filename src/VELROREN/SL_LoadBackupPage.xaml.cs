/*
 * Lists SQLite-style .db3 backup files and restores the one the user chooses, from a list, from
 * the system file picker, or through a separate OneDrive picker activity. On first appearance the
 * page picks a backup folder and FillList binds its files to lstFiles. Selecting an item or
 * picking a file passes the full path to Data.Backup.Restore. When that returns true, the page
 * marks the view model's data as not loaded and pops itself off the navigation stack.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using VELROREN.ViewModels;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Android.Widget;
using Plugin.CurrentActivity;
namespace VELROREN
{   
    public partial class LoadBackupPage : ContentPage
    {
       /// <summary>
       /// Set on the first OnAppearing and never cleared, so returning to this page does not
       /// rebuild the file list.
       /// </summary>
       private bool _bIsAppearing = false;

        public LoadBackupPage()
        {
            try
            {
                InitializeComponent();

                Title = mdlFunctions.Literal("Gesicherte Daten einlesen", "SYS_lblLoadBackup.Text", "", null);
                abbLoadBackup.Text = mdlFunctions.Literal("Search file...", "SYS_LitSearchFile", "", null);
                abbOneDrive.Text = mdlFunctions.Literal("Download von OneDrive...", "SYS_LitDownloadFromOneDrive", "", null);
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex, "", true, true, "");
            }
        }

        protected override async void OnAppearing()
        {
            if (_bIsAppearing) return;
            _bIsAppearing = true;

            try
            {
                base.OnAppearing();

                // list any files in Documents\Backups directory and show them in list
                string sPath = "";
                

                // Falls back to the app's local Backups folder when read permission is refused, or
                // when the public Documents/Backups folder does not exist.
                if (await AppGlobal.CheckAndRequestStorageReadPermission())
                {
                    // From KitKat on, the public Documents path comes from the platform API. Older
                    // versions build it by hand under the external storage root.
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat)
                    {
                        sPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).AbsolutePath;
                    }
                    else
                    {
                        sPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/Documents";
                    }
                    sPath = Path.Combine(sPath, "Backups");
                    if (!Directory.Exists(sPath))
                    {
                        sPath = Path.Combine(AppGlobal.localFolder.FullName, "Backups");
                    }
                    FillList(sPath);
                }
                else
                {
                    sPath = Path.Combine(AppGlobal.localFolder.FullName, "Backups");
                    FillList(sPath);
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex, "", true, true, "");
            }
        }

        /// <summary>
        /// Builds a fresh collection on each call. A missing directory leaves the list empty
        /// instead of failing.
        /// </summary>
        private void FillList(string sPath)
        {
            ObservableCollection<ItemViewModel> items = new ObservableCollection<ItemViewModel>();

            if(Directory.Exists(sPath))
            {
                // Searches subfolders too, so backups in nested folders under sPath are also
                // listed.
                foreach (string sFile in Directory.EnumerateFiles(sPath, "*.db3", System.IO.SearchOption.AllDirectories))
                {
                    FileInfo info = new FileInfo(sFile);
                    // Inserting at index 0 shows the files in the reverse of the enumeration
                    // order.
                    items.Insert(0, new ItemViewModel
                    {
                        Title =  Path.GetFileName(sFile),
                        Subtitle = info.CreationTime.ToShortDateString() + " " + info.CreationTime.ToShortTimeString() + "   (" + Math.Round((double)info.Length / 1024, 1).ToString() + " KB)",
                        Content = sFile
                    });
                }
            }
            lstFiles.ItemsSource = items;
        }

        async void lstFiles_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection below raises this event again with a null item, and this
                // check ignores that call.
                if (e.SelectedItem != null)
                {
                    if (await Data.Backup.Restore(((ItemViewModel)e.SelectedItem).Content, Navigation))
                    {
                        App.ViewModel.IsDataLoaded = false;
                        await Navigation.PopAsync();
                    }
                    // Runs whether or not the restore succeeded, so the same file can be tapped
                    // again.
                    lstFiles.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex, "", true, true, "");
            }
        }

        private async void LoadBackup_Click(object sender, EventArgs e)
        {
            try
            {
                var result = await FilePicker.PickAsync();
                // PickAsync gives null when the user cancels the picker, and then nothing happens.
                if (result != null)
                {
                    // The check is on the name ending only, in any letter case, with no dot
                    // required. A file such as "x.DB3" is accepted.
                    if (result.FileName.EndsWith("db3", StringComparison.OrdinalIgnoreCase))
                    {
                        if (await Data.Backup.Restore(result.FullPath, Application.Current.MainPage.Navigation))
                        {
                            try
                            {
                                // A failure here is swallowed, so the page is still popped after a
                                // successful restore.
                                App.ViewModel.IsDataLoaded = false;
                            }
                            catch {}
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        string literal = mdlFunctions.Literal("Die gewählte Datei ist keine gültige Datenbank-Sicherung.", "SYS_MsgErrorNoValidBackup", "", null);
                        Toast.MakeText(Android.App.Application.Context, literal, ToastLength.Long).Show();
                    }
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex, "", true, true, "");
            }
	    }

        private void OneDrive_Click(object sender, EventArgs e)
        {
            try
            {
                // This page never handles the picker result itself. The Picker value tags the result
                // type that App.ActivityResultType holds when the activity result comes back.
                App.ActivityResultType = (int)mdlConst.eOneDriveRequest.Picker;
                Android.Content.Intent intent = new Android.Content.Intent(CrossCurrentActivity.Current.Activity, typeof(Droid.OneDrivePickerActivity));
                // Request code 0 is passed. Any restore happens outside this page, when the
                // activity result is handled.
                CrossCurrentActivity.Current.Activity.StartActivityForResult(intent, 0);
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex, "", true, true, "");
            }
        }
    }
}
