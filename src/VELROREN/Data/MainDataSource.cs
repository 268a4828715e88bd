using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using SQLite;

namespace VELROREN.Data
{
	/// <summary>
	/// The database file, its schema and seed, and the database password. The view models open
	/// their own connections on DBFile with raw SQL.
	/// </summary>
	public static class MainDataSource
	{
		// Schema version kept in Version_SYS_T; a file with a lower version is brought up to date.
		const int iDbVersion = 1;
		const string sAudit = ", CREATED_USER TEXT, CREATED_TIME DATETIME DEFAULT CURRENT_TIMESTAMP, UPDATED_USER TEXT, UPDATED_Time DATETIME, DELETION_TIME DATETIME";
		// Column lists are split at ", ", so the composite key is written without a blank.
		static readonly Dictionary<string, string> Tables = new Dictionary<string, string>
		{
			{ "MeterGroup_T", "Group_ID INTEGER PRIMARY KEY, Title TEXT NOT NULL DEFAULT '', Description TEXT, RelatedGroup_ID INTEGER, ImagePath TEXT" + sAudit },
			{ "MeterMaster_T", "Meter_Id INTEGER PRIMARY KEY, Title TEXT NOT NULL DEFAULT '', Category TEXT, Description TEXT, ImagePath TEXT, Group_ID INTEGER, CountDesc INTEGER DEFAULT 0" + sAudit },
			{ "MeterVersion_T", "Meter_Id INTEGER NOT NULL, VersionNr INTEGER NOT NULL, MeterNr TEXT, StartQuantity REAL, InstallTime DATETIME" + sAudit + ", PRIMARY KEY (Meter_Id,VersionNr)" },
			{ "MeterReading_T", "MeterReading_Id INTEGER PRIMARY KEY, Meter_Id INTEGER NOT NULL, VersionNr INTEGER NOT NULL, MeterQuantity REAL NOT NULL, ReadingTime DATETIME NOT NULL, Consumption REAL" + sAudit },
			{ "MeterRelation_T", "Relation_Id INTEGER PRIMARY KEY, Title TEXT NOT NULL DEFAULT '', Description TEXT, ImagePath TEXT, Meter1_Id INTEGER DEFAULT 0, Meter2_Id INTEGER DEFAULT 0, Meter1b_Id INTEGER DEFAULT 0, Meter2b_Id INTEGER DEFAULT 0, Meter1c_Id INTEGER DEFAULT 0, Meter2c_Id INTEGER DEFAULT 0, Meter1d_Id INTEGER DEFAULT 0, Meter2d_Id INTEGER DEFAULT 0" + sAudit },
			{ "File_SYS_T", "File_ID INTEGER PRIMARY KEY, Filename TEXT UNIQUE, Filedata BLOB" },
			{ "Version_SYS_T", "DbVersion INTEGER, DbPwd TEXT" }
		};
		static Task tPrepare = null;
		// Restore points the password methods at a backup file while LoginPage checks it.
		internal static string sPwdFile = null;

		public static string DBFile => Path.Combine(AppGlobal.localFolderPath, "Zaehler.db3");
		// Bare file names: App.DeleteObsoleteImageFiles spares local files with these names.
		public static string DefaultImagePath => "DefaultMeter.png";
		public static string DefaultGroupImagePath => "DefaultGroup.png";
		public static string Language => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

		/// <summary>
		/// Runs once per database file; overlapping callers share the running preparation, a failed
		/// one is tried again on the next call.
		/// </summary>
		public static Task PrepareDataAccess()
		{
			if (tPrepare == null || tPrepare.IsFaulted) tPrepare = Prepare();
			return tPrepare;
		}

		// Restore calls this after replacing the file.
		internal static void ResetPrepared() { tPrepare = null; }

		static async Task Prepare()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(DBFile));
			var conn = new SQLiteAsyncConnection(DBFile, false);
			var iVersion = await getDbVersion("");
			if (iVersion >= iDbVersion) return;
			bool bNew = await conn.ExecuteScalarAsync<int>("SELECT Count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", "MeterMaster_T") == 0;
			foreach (var t in Tables)
			{
				await conn.ExecuteAsync("CREATE TABLE IF NOT EXISTS " + t.Key + " (" + t.Value + ")");
				// older files: add the columns they lack (e.g. DELETION_TIME), with name and type only
				var cols = (await conn.GetTableInfoAsync(t.Key)).Select(c => c.Name.ToLower()).ToList();
				foreach (var sCol in t.Value.Split(new[] { ", " }, StringSplitOptions.None).Where(c => !c.StartsWith("PRIMARY") && !cols.Contains(c.Split(' ')[0].ToLower())))
					await conn.ExecuteAsync("ALTER TABLE " + t.Key + " ADD COLUMN " + string.Join(" ", sCol.Split(' ').Take(2)));
			}
			if (bNew)
			{
				// example group and example meter 4 with empty titles, named by LoadData
				await conn.ExecuteAsync("INSERT INTO MeterGroup_T (Group_ID, Title, RelatedGroup_ID, CREATED_USER) VALUES (1, '', 0, '')");
				await conn.ExecuteAsync("INSERT INTO MeterMaster_T (Meter_Id, Title, Category, Group_ID, CountDesc, CREATED_USER) VALUES (4, '', '', 1, 0, '')");
				await conn.ExecuteAsync("INSERT INTO MeterVersion_T (Meter_Id, VersionNr, MeterNr, StartQuantity, InstallTime, CREATED_USER) VALUES (4, 1, '0', 0, ?, '')", DateTime.Today);
			}
			else if (iVersion < 1)
			{
				// readings are ordered as text: older "yyyy-MM-dd HH:mm:ss" values get the format sqlite-net writes now
				await conn.ExecuteAsync("UPDATE MeterReading_T SET ReadingTime = strftime('%Y-%m-%dT%H:%M:%f', ReadingTime) WHERE ReadingTime NOT LIKE '____-__-__T%' AND NOT strftime('%Y-%m-%dT%H:%M:%f', ReadingTime) Is Null");
			}
			await conn.ExecuteAsync("INSERT INTO Version_SYS_T (DbVersion, DbPwd) SELECT 0, '' WHERE NOT EXISTS (SELECT * FROM Version_SYS_T)");
			await conn.ExecuteAsync("UPDATE Version_SYS_T SET DbVersion = ?", iDbVersion);
		}

		public static Task<string> getDbName(string sDbFile)
		{
			return Task.FromResult(Path.GetFileName(sDbFile == "" ? DBFile : sDbFile));
		}

		/// <summary>
		/// The schema version of the file ("" = DBFile); 0 for a file without Version_SYS_T.
		/// </summary>
		public static async Task<int> getDbVersion(string sDbFile)
		{
			var conn = new SQLiteAsyncConnection(sDbFile == "" ? DBFile : sDbFile, false);
			if (await conn.ExecuteScalarAsync<int>("SELECT Count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", "Version_SYS_T") == 0) return 0;
			return await conn.ExecuteScalarAsync<int>("SELECT IfNull(Max(DbVersion), 0) FROM Version_SYS_T");
		}

		#region Password (a SHA-256 hash in Version_SYS_T.DbPwd; "" = none)
		static SQLiteAsyncConnection PwdConn() => new SQLiteAsyncConnection(sPwdFile ?? DBFile, false);

		static string Hash(string sPwd)
		{
			using (var sha = SHA256.Create())
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(sPwd ?? "")));
		}

		public static async Task<bool> HasDbPwd()
		{
			return await PwdConn().ExecuteScalarAsync<int>("SELECT Count(*) FROM Version_SYS_T WHERE IfNull(DbPwd, '') <> ''") > 0;
		}

		public static async Task<bool> CheckDbPwd(string sPwd)
		{
			return await PwdConn().ExecuteScalarAsync<int>("SELECT Count(*) FROM Version_SYS_T WHERE DbPwd = ?", Hash(sPwd)) > 0;
		}

		public static async Task SetDbPwd(string sPwd)
		{
			await PwdConn().ExecuteAsync("UPDATE Version_SYS_T SET DbPwd = ?", string.IsNullOrEmpty(sPwd) ? "" : Hash(sPwd));
		}
		#endregion
	}
}
