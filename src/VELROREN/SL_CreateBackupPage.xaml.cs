/*
 * Backs up the app's database to a file named by the user and can then pass that file to a share
 * sheet or to a OneDrive saver activity. OnAppearing suggests a file name from the app name and
 * the last update time. Both buttons first await CreateBackup, which writes the file and then
 * closes the page. CreateBackup records the written path in _sPath, and that path decides whether
 * sharing or upload follows. The two cloud toggles switch each other off, so at most one is on at
 * a time.
 */
using System ;
using System.IO ;
using System.Threading.Tasks ;

using AndroidX.Core.Content ;
using Android.Content ;
using Android.OS ;
using Android;
using Plugin.CurrentActivity ;
using Xamarin.Forms ;

namespace VELROREN
{
	public partial class CreateBackupPage : ContentPage
	{
		/// <summary>
		/// Path of the file written by the latest CreateBackup run, or empty when that run wrote
		/// nothing.
		/// </summary>
		private string _sPath = "";

		public CreateBackupPage ()
		{
			InitializeComponent ( ) ;
		}

		protected override async void OnAppearing ( )
		{
			base.OnAppearing ( ) ;

			try
			{
				Title = mdlFunctions.Literal ( "Daten sichern" ,
				                               "SYS_lblSaveBackup.Text" ) ;
				btnExecute.Text = mdlFunctions.Literal ( "Ausführen" ,
				                                         "SYS_LitExecute" ) ;
				lblOneDrive.Text = mdlFunctions.Literal ( "Sicherungsdatei senden oder auf OneDrive hochladen" ,
				                                          "SYS_LitBackupUploadToOneDrive" ) ;
				// Spaces become underscores and umlauts are spelled out, so "Mein Büro" gives
				// "Mein_Buero".
				var sBackupDefaultName = AppGlobal
				                        .Name ( )
				                        .Replace ( " " ,
				                                   "_" )
				                        .Replace ( "ä" ,
				                                   "ae" )
				                        .Replace ( "ö" ,
				                                   "oe" )
				                        .Replace ( "ü" ,
				                                   "ue" ) ;
				try
				{
					var time = await App.ViewModel.GetLastUpdateTime ( ) ;
					// A year of 1900 or earlier means there is no usable update time, so the
					// current time is used for the stamp.
					if ( time.Year <= 1900 )
					{
						time = DateTime.Now ;
					}

					txtFilename.Text =  $"{sBackupDefaultName}_{time:yyyyMMdd_HHmmss}.db3" ;
				}
				catch
				{
					// If reading the update time throws, the name is still built with the same
					// stamp format from the current time.
					txtFilename.Text = sBackupDefaultName +
					                   DateTime.Now.ToString ( "_yyyyMMdd_HHmmss" ) + ".db3" ;
				}
			}
			catch ( Exception ex )
			{
				AppGlobal.ErrorHandler ( ex , "" ,
				                  true ,
				                  true ) ;
			}
		}

		private async void Button_Click ( object sender , EventArgs e )
		{
			try
			{
				await CreateBackup ( ) ;

				if ( chkOneDrive.IsToggled && _sPath != "" )
				{
					Android.Net.Uri uri ;
					// From Android N on, the file is shared through a content URI from this
					// package's file provider; older versions use a plain file URI.
					if ( Build.VERSION.SdkInt >= BuildVersionCodes.N )
					{
						uri = FileProvider.GetUriForFile (
						                                  Android.App.Application.Context ,
						                                  Android.App.Application.Context.PackageName + ".fileprovider" ,
						                                  new Java.IO.File ( _sPath ) ) ;
					}
					else
					{
						uri = Android.Net.Uri.FromFile ( new Java.IO.File ( _sPath ) ) ;
					}

					var shareIntent = new Intent ( Intent.ActionSend ) ;
					shareIntent.SetDataAndType ( uri , "application/octet-stream" ) ;
					shareIntent.PutExtra ( Intent.ExtraStream , uri ) ;
					CrossCurrentActivity.Current.Activity.StartActivity (
					                                                     Intent.CreateChooser ( shareIntent ,
					                                                                            "Send to" ) ) ;
				}
			}
			catch ( Exception ex )
			{
				AppGlobal.ErrorHandler ( ex , "" , true , true ) ;
			}
		}

		private async void OneDrive_Click ( object sender , EventArgs e )
		{
			try
			{
				await CreateBackup ( ) ;

				// As for the share sheet, only a file that was actually written goes to OneDrive.
				if ( _sPath == "" )
				{
					return ;
				}

				// Tells the activity-result handling that this request comes from the OneDrive
				// saver.
				App.ActivityResultType = ( int ) mdlConst.eOneDriveRequest.Saver ;
				var intent = new Intent ( CrossCurrentActivity.Current.Activity ,
				                          typeof ( Droid.OneDriveSaverActivity ) ) ;
				// Only the bare file name is passed, not the full path in _sPath.
				intent.PutExtra ( "Filename" , txtFilename.Text ) ;
				CrossCurrentActivity.Current.Activity.StartActivityForResult ( intent , 0 ) ;
			}
			catch ( Exception ex )
			{
				AppGlobal.ErrorHandler ( ex , "" ,
				                  true ,
				                  true ) ;
			}
		}

		private void chkiCloud_Toggled ( object sender , ToggledEventArgs e )
		{
			try
			{
				if ( chkiCloud.IsToggled )
				{
					chkOneDrive.IsToggled = false ;
				}
			}
			catch
			{
			}
		}

		private void chkOneDrive_Toggled ( object sender , ToggledEventArgs e )
		{
			try
			{
				if ( chkOneDrive.IsToggled )
				{
					chkiCloud.IsToggled = false ;
				}
			}
			catch
			{
			}
		}

		private async Task CreateBackup ( )
		{
			try
			{
				var sPath = "" ;
				btnExecute.IsEnabled = false ;
				// Cleared first so that a failed or cancelled run never leaves an older path for
				// the share or upload step.
				_sPath = "" ;
				// With an empty name nothing is written; focus goes to the name field instead.
				if ( txtFilename.Text != "" )
				{
					if ( await AppGlobal.CheckAndRequestStorageWritePermission ( ) )
					{
						try
						{
							// The public Documents folder is used from KitKat on; earlier versions
							// build the path under external storage by hand.
							if ( Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat )
							{
								sPath = Android.OS.Environment.GetExternalStoragePublicDirectory ( Android.OS.Environment
								                                                       .DirectoryDocuments ).AbsolutePath ;
							}
							else
							{
								sPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/Documents" ;
							}

							if ( ! Directory.Exists ( sPath ) )
							{
								Directory.CreateDirectory ( sPath ) ;
							}

							sPath = Path.Combine ( sPath , "Backups" ) ;
							if ( ! Directory.Exists ( sPath ) )
							{
								Directory.CreateDirectory ( sPath ) ;
							}

							sPath = Path.Combine ( sPath , txtFilename.Text ) ;
						}
						catch
						{
							// If the public folder cannot be used, the file goes to a Backups
							// folder in the app's local folder, or straight into the local folder
							// if that subfolder cannot be created.
							sPath = Path.Combine ( AppGlobal.localFolder.FullName , "Backups" ) ;
							if ( ! Directory.Exists ( sPath ) )
							{
								try
								{
									Directory.CreateDirectory ( sPath ) ;
								}
								catch
								{
									sPath = AppGlobal.localFolder.FullName ;
								}
							}

							sPath = Path.Combine ( sPath , txtFilename.Text ) ;
						}

						var result = await Data.Backup.Save ( sPath ) ;
						// Any result other than NotSaved closes the page, but only BackupSaved
						// records the path, so only that case allows sharing or upload.
						if ( result != Data.Backup.eSaveReturnValues.NotSaved )
						{
							if ( result == Data.Backup.eSaveReturnValues.BackupSaved )
							{
								_sPath = sPath ;
							}

							await Navigation.PopAsync ( ) ;
						}
					}
				}
				else
				{
					txtFilename.Focus ( ) ;
				}
			}
			catch ( Exception ex )
			{
				AppGlobal.ErrorHandler ( ex , "" ,
				                  true ,
				                  true ) ;
			}
			finally
			{
				// Runs on every path, including an empty name, a refused permission or an
				// exception, so the button never stays disabled.
				btnExecute.IsEnabled = true ;
			}
		}
	}
}
