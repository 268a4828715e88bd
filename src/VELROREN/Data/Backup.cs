using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms;

namespace VELROREN.Data
{
	/// <summary>
	/// A backup is a copy of the database file; the meter and group pictures travel with it in
	/// File_SYS_T.
	/// </summary>
	public static class Backup
	{
		public enum eSaveReturnValues
		{
			NotSaved,
			BackupSaved
		}

		public static async Task<eSaveReturnValues> Save(string sPath)
		{
			try
			{
				await MainDataSource.PrepareDataAccess();
				// the local pictures of meters and groups go into File_SYS_T first
				foreach (string sFile in await App.ViewModel.GetImageFileList())
				{
					string sFullPath = Path.Combine(AppGlobal.localFolderPath, sFile);
					if (File.Exists(sFullPath)) await App.ViewModel.AddFileAsync(sFile, File.ReadAllBytes(sFullPath));
				}
				// the SQLite backup API gives a consistent copy
				await new SQLiteAsyncConnection(MainDataSource.DBFile, false).BackupAsync(sPath);
				await mdlFunctions.MsgBox("Die Datensicherung wurde erstellt.", "Datensicherung", null, "SYS_MsgInfoBackUp");
				return eSaveReturnValues.BackupSaved;
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "Backup.Save", true, false);
				await mdlFunctions.MsgBox("Die Datensicherung konnte nicht erstellt werden.", "Datensicherung", null, "SYS_MsgErrorBackUp");
				return eSaveReturnValues.NotSaved;
			}
		}

		/// <summary>
		/// Replaces the database with the backup at sPath and writes its pictures to the local
		/// folder. A password-protected backup is restored only after LoginPage accepted its
		/// password. True when the database was replaced.
		/// </summary>
		public static async Task<bool> Restore(string sPath, INavigation navigation)
		{
			bool bPwd = false;
			try
			{
				// a backup of this app: an SQLite file with the meter tables
				using (var db = new SQLiteConnection(sPath, SQLiteOpenFlags.ReadOnly, false))
				{
					if (db.ExecuteScalar<int>("SELECT Count(*) FROM sqlite_master WHERE type = 'table' AND name IN (?, ?, ?)", "MeterMaster_T", "MeterVersion_T", "MeterReading_T") < 3) throw new InvalidDataException();
					if (db.ExecuteScalar<int>("SELECT Count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", "Version_SYS_T") > 0)
						bPwd = db.ExecuteScalar<int>("SELECT Count(*) FROM Version_SYS_T WHERE IfNull(DbPwd, '') <> ''") > 0;
				}
			}
			catch
			{
				await mdlFunctions.MsgBox("Die gewählte Datei ist keine gültige Datenbank-Sicherung.", "Datensicherung", null, "SYS_MsgErrorNoValidBackup");
				return false;
			}
			try
			{
				if (bPwd)
				{
					// LoginPage asks for the backup's password (HasDbPwd/CheckDbPwd read sPwdFile)
					var login = new LoginPage();
					MainDataSource.sPwdFile = sPath;
					try
					{
						await navigation.PushModalAsync(login);
						await login.PageClosedTask;
					}
					finally
					{
						MainDataSource.sPwdFile = null;
						SQLiteAsyncConnection.ResetPool();
					}
					if (!login.IsPasswordOK) return false;
				}
				// close the pooled connections before the file is replaced
				SQLiteAsyncConnection.ResetPool();
				File.Copy(sPath, MainDataSource.DBFile, true);
				MainDataSource.ResetPrepared();
				await MainDataSource.PrepareDataAccess();
				var conn = new SQLiteAsyncConnection(MainDataSource.DBFile, false);
				foreach (var file in await conn.QueryAsync<ViewModels.FileItemViewModel>("SELECT Filename, Filedata FROM File_SYS_T WHERE NOT Filename Is Null AND NOT Filedata Is Null"))
					File.WriteAllBytes(Path.Combine(AppGlobal.localFolderPath, Path.GetFileName(file.Filename)), file.Filedata);
				await mdlFunctions.MsgBox("Die Datensicherung wurde wiederhergestellt.", "Datensicherung", null, "SYS_MsgInfoBackupRestored");
				return true;
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex, "Backup.Restore", true, false);
				await mdlFunctions.MsgBox("Die Datensicherung konnte nicht wiederhergestellt werden.", "Datensicherung", null, "SYS_MsgErrorBackUpRestore");
				return false;
			}
		}
	}
}
