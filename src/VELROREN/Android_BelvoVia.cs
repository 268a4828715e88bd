using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Text.RegularExpressions;

namespace VELROREN
{
	//***********************************************************************
	/// <summary>
	/// allgemeine Konstanten
	/// </summary>
	public sealed class Constants
	{
		public static string vbCrLf = "\r\n";
		public static string vbCr = "\r";
		public static string vbLf = "\n";
		public static string vbTab = "\t";
		public static string vbQuote = "\"";
	}

	//***********************************************************************
	/// <summary>
	/// allgemeine Globals und Konstanten
	/// </summary>
	public sealed class AppGlobal
	{
		public static string logfileName = "Error.log";
		public static bool silent = false;

		private AppGlobal()
		{ }

		public static string Name()
		{
			return Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.GetString(Zaehler.Droid.Resource.String.app_name);
		}

		public static string Version()
		{
			Context context = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
			return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
		}

		// Storage Permission  //*****************
		public static async Task<bool> CheckAndRequestStorageReadPermission()
		{
			// From API 30 the check is skipped and access is reported as granted without asking.
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.R)
			{
				// Android 11 oder höher, Zugriff immer erlauben, da die Berechtigung für den gesamten Zugriff gilt
				return true;
			}
			else
			{
				PermissionStatus oPermission;
				oPermission = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

				if (oPermission == PermissionStatus.Granted)
				{
					return true;
				}

				//On iOS you may choose to not request if the user has denied and let the user change their device settings
				if (oPermission == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS) 
				{
					return false;
				}

				// The returned rationale flag is not used; the request below always follows.
				Permissions.ShouldShowRationale<Permissions.StorageRead>();

				oPermission = await Permissions.RequestAsync<Permissions.StorageRead>();
				return (oPermission == PermissionStatus.Granted);
			}
		}

		public static async Task<bool> CheckAndRequestStorageWritePermission()
		{
			// From API 30 the check is skipped and access is reported as granted without asking.
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.R)
			{
				// Android 11 oder höher, Zugriff immer erlauben, da die Berechtigung für den gesamten Zugriff gilt
				return true;
			}
			else
			{
				PermissionStatus oPermission;
				oPermission = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

				if (oPermission == PermissionStatus.Granted)
				{
					return true;
				}

				//On iOS you may choose to not request if the user has denied and let the user change their device settings
				if (oPermission == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS) 
				{
					return false;
				}

				// The returned rationale flag is not used; the request below always follows.
				Permissions.ShouldShowRationale<Permissions.StorageWrite>();

				oPermission = await Permissions.RequestAsync<Permissions.StorageWrite>();
				return (oPermission == PermissionStatus.Granted);
			}
		}


        
		// Location Permission  //*****************
		public static async Task<bool> CheckAndRequestLocationPermission()
		{
			PermissionStatus oPermission;
			oPermission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

			if (oPermission == PermissionStatus.Granted)
			{
				return true;
			}

			//On iOS you may choose to not request if the user has denied and let the user change their device settings
			if (oPermission == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
			{
				return false;
			}

			// The returned rationale flag is not used; the request below always follows.
			Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();

			oPermission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
			return (oPermission == PermissionStatus.Granted);
		}

		//***********************************************************************
		/// <summary>
		/// kopiert eine Datei (im localFolder) an einen Speicherort auf der (Geräte-)SD-Karte
		/// </summary>
		/// <param name="sFilename"></param>
		/// <param name="sPath"></param>
		//***********************************************************************
		public static bool CopyToPublicDirectory(string sFilename, out string sPath, string sSubDirectory = "", bool bSilent = false)
		{

			try
			{
				// prüfen, auf welche Speicherkarte zugegriffen werden soll:
				if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)     // in Kitkat und höher ist von Google der Geräte-Zugriff nicht mehr zugelässig
				{
					try
					{
						// If this lookup throws, the hard-coded Documents path below is used
						// instead.
						sPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).AbsolutePath;
					}
					catch
					{
						sPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/Documents";
					}
				}
				else
				{
                    sPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/Documents";
				}


				// Ziel-Ordner anlegen, falls noch nicht vorhanden:
				if (!Directory.Exists(sPath))
				{
					Directory.CreateDirectory(sPath);
				}

				//Ggf. sogar noch ein Unterverzeichnis anlegen:
				if (!string.IsNullOrEmpty(sSubDirectory))
				{
					// Trailing slashes are trimmed so the join never yields "//".
					sPath = sPath.TrimEnd('/') + "/" + sSubDirectory;

					if (!Directory.Exists(sPath))
					{
						Directory.CreateDirectory(sPath);
					}

				}

				// An existing file with the same name is overwritten, because the writer opens
				// with FileMode.Create.
				sPath = Path.Combine(sPath, sFilename);

				using (BinaryReader bread = new BinaryReader(File.OpenRead(Path.Combine(localFolder.FullName, sFilename))))

				using (BinaryWriter bwrite = new BinaryWriter(new FileStream(sPath, FileMode.Create)))
				{
					// Copies in 2048-byte blocks; Read returns 0 only at end of file.
					byte[] buffer = new byte[2048];
					int length = 0;
					while ((length = bread.Read(buffer, 0, buffer.Length)) > 0)
					{
						bwrite.Write(buffer, 0, length);
					}
				}


				return true;
			}
			catch (Exception ex)
			{
				// With bSilent set the error is swallowed and only the false result reports it.
				if(!bSilent)
				{
					AppGlobal.ErrorHandler(ex);
				}
				sPath = "";
				return false;
			}
		}
        
        public static bool IsAppInstalled(string packageName, Activity activity)
        {
            var pm = activity.PackageManager;

            bool isInstalled = false;

			try
			{
                 // Only the thrown NameNotFoundException is taken to mean "not installed"; any
                 // other exception reaches the caller.
                 pm.GetPackageInfo(packageName, PackageInfoFlags.Activities);  
                isInstalled = true;
            }
			catch (Android.Content.PM.PackageManager.NameNotFoundException)
			{
                isInstalled = false;
            }

            return isInstalled;
        }

        //***********************************************************************
        /// <summary>
        /// prüft, ob die angegebene Datei existiert
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        //***********************************************************************
        public static bool FileExists(string sPath)
		{ 
			return File.Exists(sPath);
		}

		//***********************************************************************
		/// <summary>
		/// kopiert die gewünschte Datei
		/// </summary>
		/// <param name="sSourcePath"></param>
		/// <param name="sDestPath"></param>
		/// <param name="fileMode"></param>
		//***********************************************************************
		public static bool CopyFile(string sSourcePath,
		                      string sDestPath,
		                      FileMode fileMode = FileMode.Create,
		                      bool bSilent = false)
		{
			
			try
			{
				using (BinaryReader bread = new BinaryReader(File.OpenRead(sSourcePath)))
				using (BinaryWriter bwrite = new BinaryWriter(new FileStream(sDestPath, fileMode)))
				{
					byte[] buffer = new byte[2048];
					int length = 0;
					while ((length = bread.Read(buffer, 0, buffer.Length)) > 0)
					{
						bwrite.Write(buffer, 0, length);
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				if(!bSilent)
				{
					AppGlobal.ErrorHandler(ex);
				}
				return false;
			}
		}

		//***********************************************************************
		/// <summary>
		/// löscht die gewünschte Datei
		/// </summary>
		/// <param name="sPath"></param>
		//***********************************************************************
		public static void FileDelete(string sPath)
		{
			File.Delete(sPath);
		}

		//***********************************************************************
		/// <summary>
		/// erstellt eine Datei aus dem Stream
		/// </summary>
		/// <param name="readStream"></param>
		/// <param name="sDestinationFile"></param>
		/// <param name="fileMode"></param>
		//***********************************************************************
		public static void SaveStreamToFile(
			Stream readStream,
			string sDestinationFile,
			FileMode fileMode = FileMode.Create)
		{
			int len = 256;
			byte[] buffer = new byte[len];
			int readBytes = readStream.Read(buffer, 0, len);
			FileStream fileStream = new FileStream(sDestinationFile, fileMode, FileAccess.Write);

			try
			{
				while (readBytes > 0)
				{
					fileStream.Write(buffer, 0, readBytes);
					readBytes = readStream.Read(buffer, 0, len);
				}
			}
			finally
			{
				fileStream.Close();
			}
		}

		//***********************************************************************
		/// <summary>
		/// normalisiert den angegebenen Dateinamen
		/// </summary>
		/// <param name="sFilename"></param>
		/// <returns></returns>
		//***********************************************************************
		public static string FileNameLegal(string sFilename)
		{
			string sLegal = sFilename;

			try
			{
				foreach (char invalidFileNameChar in System.IO.Path.GetInvalidFileNameChars())
				{
					sLegal = sLegal.Replace(invalidFileNameChar, '-');
				}

				foreach (char invalidPathChar in System.IO.Path.GetInvalidPathChars())
				{
					sLegal = sLegal.Replace(invalidPathChar, '-');
				}

				// unzulässige Sonderzeichen durch "-" ersetzen
				sLegal = System.Text.RegularExpressions.Regex.Replace(sLegal, @"[\/?:*""><|]+", "-", RegexOptions.Compiled);

				// evtl. am Beginn verbleibender "-" entfernen, falls ein Sonderzeichen ersetzt wurde
				while (sLegal.StartsWith("-"))
				{
					sLegal = sLegal.Substring(1);
				}

				// Dateinamen auf 100 Zeichen beschränken
				if (sLegal.Length > 100)
				{
					sLegal = sLegal.Substring(0, 100);
				}

				// falls ein Leerstring als Rückgabe übrig geblieben ist:
				if (sLegal.Length == 0)
				{
					// A name made only of separators would otherwise end up empty.
					sLegal = "test";
				}
			}
			catch
			{

			}

			return sLegal;
		}

		public static DirectoryInfo installedLocation =
			new DirectoryInfo(
				System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));

		public static DirectoryInfo localFolder =
			new DirectoryInfo(
				System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData));
		
		public static string installedLocationPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
		
		public static string localFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

		/// <summary>
		/// Every value is stored as a string; callers must convert it back themselves. A null
		/// default becomes "".
		/// </summary>
		public static object getLocalSetting(string sKey, object oDefault)
		{
			// Local and roaming values live in two separate preference files that differ only by
			// suffix.
			ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences(
				Android.App.Application.Context.PackageName + ".Local",
				FileCreationMode.Private);

			if (oDefault == null)
			{
				oDefault = "";
			}

			return prefs.GetString(sKey, oDefault.ToString());
		}

		public static void setLocalSetting(string sKey, object oValue)
		{
			ISharedPreferencesEditor prefs = Android.App.Application.Context.GetSharedPreferences(
				Android.App.Application.Context.PackageName + ".Local",
				FileCreationMode.Private).Edit();

			if (oValue == null)
			{
				oValue = "";
			}

			prefs.PutString(sKey, oValue.ToString());
			// Commit writes synchronously, so the value is on disk when this returns.
			prefs.Commit();
		}

		public static object getRoamingSetting(string sKey, object oDefault)
		{
			ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences(
				Android.App.Application.Context.PackageName + ".Roaming",
				FileCreationMode.Private);

			if (oDefault == null)
			{
				oDefault = "";
			}

			return prefs.GetString(sKey, oDefault.ToString());
		}

		public static void setRoamingSetting(string sKey, object oValue)
		{
			ISharedPreferencesEditor prefs = Android.App.Application.Context.GetSharedPreferences(
				Android.App.Application.Context.PackageName + ".Roaming",
				FileCreationMode.Private).Edit();

			if (oValue == null)
			{
				oValue = "";
			}

			prefs.PutString(sKey, oValue.ToString());
			prefs.Commit();
		} // end SetRoamingSetting

		//***********************************************************************
		/// <summary>
		/// prüft, ob die App Daten automatisch gespeichert werden sollen
		/// (nur auf Applicaiton scope verfügbar)
		/// </summary>
		/// <returns></returns>
		//***********************************************************************
		public static bool getAutoSave()
		{
			try
			{
				// Reads a string, so only values that Convert.ToBoolean accepts, such as "True" or
				// "False", count; anything else gives false.
				return Convert.ToBoolean(AppGlobal.getRoamingSetting("bAutoSave", false));
			}
			catch
			{            // falls kein gültiger Wert hinterlegt ist, wird davon ausgegangen, dass das Flag aus ist:
				return false;
			}
		}

		//***********************************************************************
		/// <summary>
		/// schreibt eine allgemeine Fehlermeldung in den Error.log
		/// </summary>
		/// <param name="ex"></param>
		/// <param name="sAdditionalInfo"></param>
		//***********************************************************************
		public async static void ErrorHandler(Exception ex,
		                                      string sAdditionalInfo = "",
		                                      bool bWriteLog = true,
		                                      bool bShowMsgBox = true,
		                                      string sTitle = "")
		{
			try
			{
				string sText = ex.Message;

				if(bShowMsgBox &&
				   !silent)
				{
					if(string.IsNullOrEmpty(sTitle))
					{
						sTitle = mdlFunctions.Literal("Ein Problem ist aufgetreten", "SYS_LitErrorHandlerMsgBoxTitle");
					}

					await mdlFunctions.MsgBox(sText, sTitle);
				}

				if(bWriteLog)
				{
					// Log format: HResult, a tab, the message, then the optional source and extra
					// info.
					sText = ex.HResult.ToString() + Constants.vbTab + sText;

					if (!string.IsNullOrEmpty(ex.Source))
					{
						sText += " - Src: " + ex.Source;
					}

					if (!string.IsNullOrEmpty(sAdditionalInfo))
					{
						sText += " (" + sAdditionalInfo + ")";
					}
					// Not awaited, so the log write runs on after this method has returned.
					LogError(sText);
				}
			}
			catch
			{

			}

		} // end ErrorHandler

		public async static Task LogError(string sText)
		{
			await LogError(sText, logfileName);
		}
		public async static Task LogError(System.Collections.ObjectModel.Collection<string> lines)
		{
			await LogError(lines, logfileName);
		}

		public async static Task LogError(string sText, string sLogFile)
		{
			try
			{
                await LogError(new Collection<string>() { sText }, sLogFile);
            }
			catch
			{
				// falls das Logfile mal nicht schreibbar ist, dann haben wir halt irgendwie Pech gehabt, zur Laufzeit geht aus diesem Grund nichts los!
			}
		}

		public async static Task LogError(System.Collections.ObjectModel.Collection<string> lines, string sLogFile)
		{
			try
			{
				string sText = "";

				for (int i = 0; i <= lines.Count - 1; i++)
				{
					// Lines that already begin with today's short date are taken as stamped and
					// left unchanged. Other lines get time, app name and version added, and the
					// caller's collection is changed in place.
					if(!lines[i].StartsWith(DateTime.Now.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern)))
					{
						lines[i] = DateTime.Now.ToString() + Constants.vbTab  + Name() + " " + Version() + Constants.vbTab + lines[i];
					}
					// Every line, the first one included, starts with CRLF, so each entry begins
					// with a blank separator.
					sText = sText + Constants.vbCrLf + lines[i];
				}

				// Appends to the log file in localFolder and creates it if it is missing.
				using (StreamWriter sw = File.AppendText(System.IO.Path.Combine(localFolder.FullName, sLogFile)))
				{
					await sw.WriteLineAsync(sText);
					sw.Close();
				}
			}
			catch
			{
				// falls das Logfile mal nicht schreibbar ist, dann haben wir halt irgendwie Pech gehabt, zur Laufzeit geht aus diesem Grund nichts los!
			}
		}  // end LogError

	} // end AppGlobal
} // end namespace
