/*
 * Imports CSV files into meters by driving the app through Phone commands, then checks the live
 * readings in the app's SQLite database and the files an export leaves under the device folder.
 * Csv puts the input file into the test's own device folder, Readings reads back every meter's
 * live readings in time order, and Exported lists the CSV files of a device subfolder. An import
 * must get a meter, a file, a delimiter and the date and quantity columns before Import and the
 * confirming Yes store anything.
 */
namespace Zaehler.Tests;

public class CsvTests
{
    // A CSV file the user picks, written on this machine.
    static string Csv(Phone phone, string sText)
    {
        // The path is handed to the app's file command, so the file must sit inside this phone's
        // device folder.
        string sPath = Path.Combine(phone.Folder, "in.csv");
        File.WriteAllText(sPath, sText);
        return sPath;
    }

    // The live readings as "meter/version time quantity consumption", in time order, from the database.
    static string[] Readings(Phone phone)
    {
        var db = new SQLite.SQLiteConnection(phone.LocalFile("Zaehler.db3"), false);
        // Rows with a DELETION_TIME are soft-deleted and left out; the finally closes the
        // connection so the app can go on using the file.
        try { return db.QueryScalars<string>("SELECT Meter_Id || '/' || VersionNr || ' ' || ReadingTime || ' ' || MeterQuantity || ' ' || Consumption FROM MeterReading_T WHERE DELETION_TIME Is Null ORDER BY ReadingTime").ToArray(); }
        finally { db.Close(); }
    }

    /// <summary>
    /// A folder the app never created gives an empty array rather than an exception, so tests can
    /// assert that nothing was exported.
    /// </summary>
    static string[] Exported(Phone phone, string sFolder) => Directory.Exists(Path.Combine(phone.Folder, sFolder))
        ? Directory.GetFiles(Path.Combine(phone.Folder, sFolder), "*.csv") : new string[0];

    [Fact]
    public void ImportFromMainPagePutsASemicolonFilesRowsOnThePickedMeter()
    {
        var phone = new Phone();
        // The new meter starts at 1000 and becomes meter 5, the id the expected readings carry.
        phone.Run("tap 3", "type txtTitle Wasser", "pick cboCategory Stromzähler", "type txtStartQuantity 1000", "tap Save");
        // Decimal points and decimal commas are mixed in one file, and only the last row carries a
        // time of day.
        string sFile = Csv(phone, "Datum;Stand;Notiz\n2024-01-31;1012.5;a\n2024-02-29;1030,25;b\n2024-03-31 07:15;1100;c\n");
        Assert.Contains("(MeterSelectPage)", phone.Send("tap \"Import readings\""));
        Assert.Contains("file: pick a file", phone.Send("select Wasser"));
        string s = phone.Run("file " + sFile, "pick cboTZ ;");
        Assert.Contains("| 2024-02-29 | 1030,25 | b", s);
        // Rows from 2 skips the header line.
        Assert.Contains("alert: Import", phone.Run("pick cboColReadingTime A", "pick cboColMeterQuantity B", "type txtRowsFrom 2", "tap Import"));
        Assert.Contains("(MainPage)", phone.Send("answer Yes"));
        // Each consumption is the quantity minus the one before, the first against the start
        // quantity: 1012.5 - 1000 = 12.5, 1030.25 - 1012.5 = 17.75, 1100 - 1030.25 = 69.75.
        Assert.Equal(new[] { "5/1 2024-01-31T00:00:00.000 1012.5 12.5", "5/1 2024-02-29T00:00:00.000 1030.25 17.75",
            "5/1 2024-03-31T07:15:00.000 1100.0 69.75" }, Readings(phone));
    }

    [Fact]
    public void ImportOnReadingsPageFromACommaFileAndExportReadsBackTheSame()
    {
        var phone = new Phone();
        string sFile = Csv(phone, "Zeit,Zählerstand\n2024-04-01 08:30,1150.5\n2024-05-01,1200\n");
        phone.Run("select Beispiel-Zähler", "tap Show", "tap \"Import readings\"", "file " + sFile, "pick cboTZ ,",
            "pick cboColReadingTime A", "pick cboColMeterQuantity B", "tap Import");
        // rows 1 to 3: the header row holds no date and is left out
        string s = phone.Send("answer Yes");
        Assert.Contains("(MeterReadingsPage)", s);
        Assert.Contains("1,200.00 | 49.50", s);
        // The example meter (id 4) has no earlier reading, so the first consumption equals its
        // quantity, and the second is 1200 - 1150.5 = 49.5.
        Assert.Equal(new[] { "4/1 2024-04-01T08:30:00.000 1150.5 1150.5", "4/1 2024-05-01T00:00:00.000 1200.0 49.5" }, Readings(phone));

        phone.Run("back", "tap Export");
        string sExport = Assert.Single(Exported(phone, "sdcard/Documents"));
        Assert.Contains(phone.Events, e => e.Contains("share:") && e.Contains(sExport));
        // The export also keeps a copy with the same name in the app's local folder, and both must
        // hold the same text.
        Assert.Equal(File.ReadAllText(sExport), File.ReadAllText(phone.LocalFile(Path.GetFileName(sExport))));
        string[] lines = File.ReadAllLines(sExport);
        Assert.Equal("Beispiel-Zähler,Stromzähler,", lines[0]);
        // The second line is skipped; dates come out in the current culture's format, 1200 loses
        // its decimals, and the file ends with an empty line.
        Assert.Equal(new[] { $",,{new DateTime(2024, 4, 1, 8, 30, 0)},1150.5,1150.5", $",,{new DateTime(2024, 5, 1)},1200,49.5", "" }, lines.Skip(2));
    }

    [Fact]
    public void ImportAndExportTakeTheNumberFormatNotTheDisplayLanguage()
    {
        // German number format (',') under the device's display language ('.')
        var culture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
        // The default thread culture is swapped before the phone is created and restored in the
        // finally, so later tests keep the previous one.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var phone = new Phone();
            string sFile = Csv(phone, "2024-04-01;1150.5\n2024-05-01;1200,25\n");
            phone.Run("select Beispiel-Zähler", "tap Show", "tap \"Import readings\"", "file " + sFile, "pick cboTZ ;",
                "pick cboColReadingTime A", "pick cboColMeterQuantity B", "tap Import", "answer Yes");
            Assert.Equal(new[] { "4/1 2024-04-01T00:00:00.000 1150.5 1150.5", "4/1 2024-05-01T00:00:00.000 1200.25 49.75" }, Readings(phone));
            phone.Run("back", "tap Export");
            string[] lines = File.ReadAllLines(Assert.Single(Exported(phone, "sdcard/Documents")));
            // Under the German format the delimiter becomes ';' and the decimal separator ',',
            // checked here on the second data row.
            Assert.Equal($";;{new DateTime(2024, 5, 1)};1200,25;49,75", lines[3]);
        }
        finally { System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture; }
    }

    [Fact]
    public void ExportWithoutAnyMeterWritesNothing()
    {
        var phone = new Phone();
        phone.Run("select Beispiel-Zähler", "tap Show", "tap Delete", "answer Yes", "tap Export");
        // With its only meter deleted there is nothing to export, so neither the local folder nor
        // Documents gets a CSV and nothing is shared.
        Assert.Empty(Exported(phone, "files").Concat(Exported(phone, "sdcard/Documents")));
        Assert.DoesNotContain(phone.Events, e => e.Contains("share:"));
    }

    [Fact]
    public void CancellingTheMeterPickEndsTheImportFromMainPage()
    {
        var phone = new Phone();
        // imgCancel closes the meter picker before any meter is chosen.
        Assert.Contains("(MainPage)", phone.Run("tap \"Import readings\"", "tap imgCancel"));
        // the main page's import does not keep waiting for the closed picker
        Assert.DoesNotContain(phone.Events, e => e.StartsWith("warning:"));
    }

    [Fact]
    public void ImportAsksForTheDelimiterAndAFileWithoutDatesOrNumbersImportsNothing()
    {
        var phone = new Phone();
        string sFile = Csv(phone, "Datum;Stand\nkein Datum;1000\n2024-06-01;xyz\n;\n");
        // Tapping Import before a delimiter is picked raises the delimiter alert.
        string s = phone.Run("select Beispiel-Zähler", "tap Show", "tap \"Import readings\"", "file " + sFile, "tap Import");
        Assert.Contains("Bitte geben Sie ein Spalten-Trennzeichen ein.", s);
        // Each data row fails: no date, a quantity that is no number, or both fields empty.
        s = phone.Run("answer OK", "pick cboTZ ;", "pick cboColReadingTime A", "pick cboColMeterQuantity B", "tap Import", "answer Yes");
        // nothing imported: the page stays open with the rows
        Assert.Contains("(MeterReadingImportPage)", s);
        Assert.Contains("| 2024-06-01 | xyz", s);
        // The query covers every meter, so the example meter has no live reading either.
        Assert.Empty(Readings(phone));
    }
}
