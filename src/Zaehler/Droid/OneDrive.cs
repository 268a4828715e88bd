using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Essentials;

namespace VELROREN.Droid
{
    /// <summary>
    /// Lets the user pick a backup file in the OneDrive folder and returns a local copy of it as
    /// the extra "Path"; MainActivity.OnActivityResult restores it and deletes the copy.
    /// </summary>
    [Activity]
    public class OneDrivePickerActivity : Activity
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                string sFolder = AppGlobal.getLocalSetting("OneDriveFolder", Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/OneDrive").ToString();
                var result = await FilePicker.PickAsync(new PickOptions { PickerTitle = "OneDrive: " + sFolder });
                if (result == null)
                    SetResult(Result.Canceled);
                else
                {
                    string sPath = Path.Combine(FileSystem.CacheDirectory, result.FileName);
                    File.Copy(result.FullPath, sPath, true);
                    Intent intent = new Intent();
                    intent.PutExtra("Path", sPath);
                    SetResult(Result.Ok, intent);
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }
            Finish();
        }
    }

    /// <summary>
    /// Puts the backup named by the extra "Filename" (in Documents/Backups) into the OneDrive
    /// folder, which the setting "OneDriveFolder" names.
    /// </summary>
    [Activity]
    public class OneDriveSaverActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                string sFolder = AppGlobal.getLocalSetting("OneDriveFolder", Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/OneDrive").ToString();
                string sFile = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).AbsolutePath, "Backups", Intent.GetStringExtra("Filename"));
                Directory.CreateDirectory(sFolder);
                File.Copy(sFile, Path.Combine(sFolder, Path.GetFileName(sFile)), true);
                Toast.MakeText(this, "OneDrive: " + Path.Combine(sFolder, Path.GetFileName(sFile)), ToastLength.Long).Show();
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }
            Finish();
        }
    }
}
