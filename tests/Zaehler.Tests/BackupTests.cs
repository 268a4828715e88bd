namespace Zaehler.Tests;

public class BackupTests
{
    /// <summary>
    /// The app's German messages after a successful restore and after a refused file; the tests
    /// find them on the screen or in a toast line.
    /// </summary>
    const string sRestored = "Die Datensicherung wurde wiederhergestellt.", sNoBackup = "Die gewählte Datei ist keine gültige Datenbank-Sicherung.";

    // Full version; meter Wasser with a picture from the album and one reading, then a backup: its path.
    static (Phone, string) Saved()
    {
        // A fresh phone per call, so its Backups folder is empty until the backup below and the
        // Single at the end finds exactly one file.
        var phone = new Phone(purchased: true);
        string sPng = Path.Combine(phone.Folder, "red.png");
        // The bytes become the file that the album answer below hands to the app as the meter's
        // picture.
        File.WriteAllBytes(sPng, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAACgAAAAeCAIAAADRv8uKAAAAKUlEQVR4nO3NoQ0AAAwCMP5/ensBh2lS31wysVnFYrFYLBaLxWKxWFx5Pp2rjeB5c/4AAAAASUVORK5CYII="));
        // The meter starts at 100; the reading of 150 on 2024-02-01 10:00 gives a consumption of
        // 150 - 100 = 50, which the restore test later finds as "150.00 | 50.00".
        phone.Run("tap 3", "type txtTitle Wasser", "pick cboCategory Stromzähler", "type txtStartQuantity 100",
            "date dprInstallTime 2024-01-01", "time tprInstallTime 08:00", "tap \"Set picture\"", "tap abbSelectFromAlbum", "photo " + sPng, "tap Save",
            "select Wasser", "tap Show", "tap Add", "type txtMeterQuantity 150", "date dprReadingTime 2024-02-01", "time tprReadingTime 10:00", "tap Save", "back");
        string s = phone.Run("tap Backup", "tap btnExecute");
        Assert.Contains("Die Datensicherung wurde erstellt.", s);
        // Closes the confirmation dialog, so the next command meets the page and not the dialog.
        phone.Send("answer OK");
        // Single throws when the Backups folder holds no file or several.
        return (phone, Directory.GetFiles(Path.Combine(phone.Folder, "sdcard/Documents/Backups")).Single());
    }

    // A change after the backup: meter Gas.
    static void Change(Phone phone) =>
        Assert.Contains("Gas", phone.Run("tap 3", "type txtTitle Gas", "pick cboCategory Stromzähler", "type txtStartQuantity 7", "tap Save"));

    // Every row of the data tables, pictures included.
    static string Dump(string sFile)
    {
        // Opened read-only, so dumping a backup or the live database never changes it.
        var db = new SQLite.SQLiteConnection(sFile, SQLite.SQLiteOpenFlags.ReadOnly, false);
        try
        {
            // For each table, every column is wrapped in quote() and joined with commas, and the
            // rows are joined with " | " in rowid order. For example, a row (1, 'a.jpg', blob)
            // becomes 1,'a.jpg',X'…', so text, numbers and picture bytes all take part in the
            // comparison.
            return string.Join("\n", new[] { "MeterGroup_T", "MeterMaster_T", "MeterVersion_T", "MeterReading_T", "MeterRelation_T", "File_SYS_T" }.Select(t =>
                t + ": " + db.ExecuteScalar<string>("SELECT group_concat(r, ' | ') FROM (SELECT " + string.Join(" || ',' || ", db.GetTableInfo(t).Select(c => "quote(" + c.Name + ")")) + " AS r FROM " + t + " ORDER BY rowid)")));
        }
        finally { db.Close(); }
    }

    /// <summary>
    /// Throws unless the app's files folder holds exactly one Photo-*.jpg, the picture saved for
    /// Wasser.
    /// </summary>
    static string Picture(Phone phone) => Directory.GetFiles(Path.Combine(phone.Folder, "files"), "Photo-*.jpg").Single();

    [Fact]
    public void BackupSavesTheDatabaseWithItsPictureAndSharesIt()
    {
        var (phone, sBackup) = Saved();
        // The name must be Zaehler_, eight digits, an underscore, six digits and .db3.
        Assert.Matches(@"^Zaehler_\d{8}_\d{6}\.db3$", Path.GetFileName(sBackup));
        Assert.Equal(Dump(phone.LocalFile("Zaehler.db3")), Dump(sBackup));
        // The picture row's blob starts with the PNG signature bytes, so the backup carries the
        // image data itself and not only its file name.
        Assert.Contains("File_SYS_T: 1,'" + Path.GetFileName(Picture(phone)) + "',X'89504E47", Dump(sBackup));
        // The second backup, with chkOneDrive toggled, is expected to hand its file to another
        // app, which the device records as a share event line.
        phone.Run("tap Backup", "toggle chkOneDrive", "tap btnExecute", "answer OK");
        Assert.Contains(phone.Events, e => e.Contains("share") && e.Contains("sdcard/Documents/Backups/Zaehler_"));
    }

    [Fact]
    public void RestoreFromTheListBringsBackTheBackupsDataAndPicture()
    {
        var (phone, sBackup) = Saved();
        string sDump = Dump(sBackup), sPicture = Picture(phone);
        byte[] picture = File.ReadAllBytes(sPicture);
        Change(phone);
        // With the local picture deleted, the byte comparison below passes only if the restore
        // writes the picture file back from the backup.
        File.Delete(sPicture);
        Assert.Contains(sRestored, phone.Run("tap Restore", "select " + Path.GetFileName(sBackup)));
        string s = phone.Send("answer OK");
        Assert.Contains("Wasser", s);
        Assert.DoesNotContain("Gas", s);
        Assert.Equal(sDump, Dump(phone.LocalFile("Zaehler.db3")));
        Assert.Equal(picture, File.ReadAllBytes(sPicture));
        // Same numbers as in Saved: 150 read against a start of 100 gives 50.00; the date appears
        // month first.
        Assert.Contains("02/01/2024 10:00 | 1 | 150.00 | 50.00", phone.Run("select Wasser", "tap Show"));
    }

    [Fact]
    public void PickedDb3FileIsRestored()
    {
        var (phone, sBackup) = Saved();
        string sPicked = Path.Combine(phone.Folder, "picked.db3");
        // Moved out of the Backups folder, so the backup can be reached only through the file
        // chooser.
        File.Move(sBackup, sPicked);
        Change(phone);
        Assert.Contains(sRestored, phone.Run("tap Restore", "tap \"Search file...\"", "file " + sPicked));
        Assert.DoesNotContain("Gas", phone.Send("answer OK"));
        Assert.Equal(Dump(sPicked), Dump(phone.LocalFile("Zaehler.db3")));
    }

    [Fact]
    public void FileThatIsNoBackupIsRefusedAndTheDataStays()
    {
        var (phone, _) = Saved();
        Change(phone);
        string sDump = Dump(phone.LocalFile("Zaehler.db3")), sText = Path.Combine(phone.Folder, "notes.txt"), sJunk = Path.Combine(phone.Folder, "junk.db3"), sOther = Path.Combine(phone.Folder, "other.db3");
        File.WriteAllText(sText, "hello");
        File.WriteAllText(sJunk, "hello");
        var db = new SQLite.SQLiteConnection(sOther);
        db.Execute("CREATE TABLE MeterMaster_T (Meter_Id INTEGER)");
        db.Close();
        phone.Run("tap Restore", "tap \"Search file...\"", "file " + sText);
        // The plain text file is refused with a toast, so the check looks at the last event line
        // and not at the screen.
        Assert.Contains("toast: " + sNoBackup, phone.Events.Last());
        // A file with a .db3 name but text content is refused, and the message appears on the
        // screen.
        Assert.Contains(sNoBackup, phone.Run("tap \"Search file...\"", "file " + sJunk));
        // A real SQLite file whose only table is a one-column MeterMaster_T is refused too; answer
        // OK first closes the previous message.
        Assert.Contains(sNoBackup, phone.Run("answer OK", "tap \"Search file...\"", "file " + sOther));
        // After the last refusal the app stays on the restore page.
        Assert.Contains("(LoadBackupPage)", phone.Send("answer OK"));
        Assert.Equal(sDump, Dump(phone.LocalFile("Zaehler.db3")));
        // Going back shows the meter added after the backup, so no refused file touched the data.
        Assert.Contains("Gas", phone.Send("back"));
    }

    [Fact]
    public void OneDriveRestoresThePickedFileAndDeletesTheCopy()
    {
        var (phone, sBackup) = Saved();
        string sOneDrive = Path.Combine(phone.Folder, "sdcard/OneDrive/od.db3");
        Directory.CreateDirectory(Path.GetDirectoryName(sOneDrive));
        File.Move(sBackup, sOneDrive);
        Change(phone);
        // The download opens a file request whose prompt names the OneDrive folder; the next
        // command answers it with the moved backup.
        Assert.Contains("file: OneDrive: " + Path.GetDirectoryName(sOneDrive), phone.Run("tap Restore", "tap \"Download von OneDrive...\""));
        Assert.Contains(sRestored, phone.Send("file " + sOneDrive));
        Assert.DoesNotContain("Gas", phone.Send("answer OK"));
        Assert.Equal(Dump(sOneDrive), Dump(phone.LocalFile("Zaehler.db3")));
        // The restore is expected to leave no copy of the picked file in the device's cache
        // folder.
        Assert.False(File.Exists(Path.Combine(phone.Folder, "cache/od.db3")));
    }

    [Fact]
    public void OneDriveSaverPutsTheNewBackupIntoTheOneDriveFolder()
    {
        var (phone, sBackup) = Saved();
        // With an empty file name, the OneDrive button must neither save nor open a dialog, so the
        // page stays and no "answer:" prompt shows.
        string s = phone.Run("tap Backup", "type txtFilename", "tap OneDrive");  // no name: nothing is saved, nor sent to OneDrive
        Assert.Contains("(CreateBackupPage)", s);
        Assert.DoesNotContain("answer:", s);
        phone.Run("type txtFilename up.db3", "tap OneDrive", "answer OK");
        string sSaved = Path.Combine(phone.Folder, "sdcard/OneDrive/up.db3");
        // The toast names the full path of the new file in the OneDrive folder.
        Assert.Contains(phone.Events, e => e == "toast: OneDrive: " + sSaved);
        Assert.Equal(Dump(phone.LocalFile("Zaehler.db3")), Dump(sSaved));
    }

    [Fact]
    public void PasswordProtectedBackupIsRestoredOnlyWithItsPassword()
    {
        var (phone, sBackup) = Saved();
        var db = new SQLite.SQLiteConnection(sBackup);
        // Stores the Base64 of the SHA-256 of the password typed later, so the backup now demands
        // that password before it is restored.
        db.Execute("UPDATE Version_SYS_T SET DbPwd = ?", Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData("geheim"u8.ToArray())));
        db.Close();
        Change(phone);
        // A wrong password gives an error; answer OK and Cancel below then return to the restore
        // page with the data unchanged.
        Assert.Contains("Wrong password", phone.Run("tap Restore", "select " + Path.GetFileName(sBackup), "type txtPwd falsch", "tap OK"));
        Assert.Contains("(LoadBackupPage)", phone.Run("answer OK", "tap Cancel"));
        Assert.Contains("Gas", phone.Send("back"));
        Assert.Contains(sRestored, phone.Run("tap Restore", "select " + Path.GetFileName(sBackup), "type txtPwd geheim", "tap OK"));
        Assert.DoesNotContain("Gas", phone.Send("answer OK"));
    }

    [Fact]
    public void OlderBackupIsBroughtUpToDate()
    {
        var phone = new Phone(purchased: true);
        string sOld = Path.Combine(phone.Folder, "old.db3");
        var db = new SQLite.SQLiteConnection(sOld);
        // An older schema: no File_SYS_T, MeterRelation_T or Version_SYS_T, and fewer columns than
        // the current tables.
        db.Execute("CREATE TABLE MeterGroup_T (Group_ID INTEGER PRIMARY KEY, Title TEXT, Description TEXT, RelatedGroup_ID INTEGER, ImagePath TEXT)");
        db.Execute("CREATE TABLE MeterMaster_T (Meter_Id INTEGER PRIMARY KEY, Title TEXT, Category TEXT, Description TEXT, ImagePath TEXT, Group_ID INTEGER, CountDesc INTEGER)");
        db.Execute("CREATE TABLE MeterVersion_T (Meter_Id INTEGER, VersionNr INTEGER, MeterNr TEXT, StartQuantity REAL, InstallTime DATETIME)");
        db.Execute("CREATE TABLE MeterReading_T (MeterReading_Id INTEGER PRIMARY KEY, Meter_Id INTEGER, VersionNr INTEGER, MeterQuantity REAL, ReadingTime DATETIME, Consumption REAL)");
        db.Execute("INSERT INTO MeterMaster_T VALUES (7, 'Alt', 'Gaszähler', '', '', 0, 0)");
        db.Execute("INSERT INTO MeterVersion_T VALUES (7, 1, '1', 10, '2023-01-01 08:00:00')");
        db.Execute("INSERT INTO MeterReading_T VALUES (1, 7, 1, 30, '2023-02-01 10:00:00', 20)");
        db.Close();
        // Restoring this file must succeed, which shows the restore brings the older tables up to
        // the current schema instead of refusing them.
        Assert.Contains(sRestored, phone.Run("tap Restore", "tap \"Search file...\"", "file " + sOld));
        Assert.Contains("Alt", phone.Send("answer OK"));
        Assert.Contains("02/01/2023 10:00 | 1 | 30.00 | 20.00", phone.Run("select Alt", "tap Show"));
    }
}
