/*
 * Tests meter and group management through Phone commands: the tree on the main page, adding,
 * editing and deleting meters, editing groups, and meter pictures. Results are read back from the
 * screen text and with raw SQL through Query, which opens and closes the database file on each
 * call. Picture writes an uncompressed BMP that the photo command hands to the camera or album
 * page. The example meter has id 4, so the first meter a test adds gets id 5.
 */
namespace Zaehler.Tests;

public class MetersTests
{
    static List<string> Query(Phone phone, string sSql)
    {
        var db = new SQLite.SQLiteConnection(phone.LocalFile("Zaehler.db3"), false);
        // QueryScalars returns the first column of every row as a string, so each query joins the
        // fields it needs with ||.
        try { return db.QueryScalars<string>(sSql); }
        finally { db.Close(); }
    }

    // A plain 24-bit BMP of w x h pixels; the album and the camera take any picture BitmapFactory reads.
    static string Picture(Phone phone, int w, int h)
    {
        string sPath = Path.Combine(phone.Folder, $"pic{w}x{h}.bmp");
        // Each pixel row takes 3 bytes per pixel rounded up to a multiple of 4: 40 pixels give 120
        // bytes, 3000 give 9000.
        int iRow = (w * 3 + 3) & ~3;
        using var bw = new BinaryWriter(File.Create(sPath));
        // The 14-byte file header: the BM signature, the file size, a reserved zero and the pixel
        // data offset 54 (14 + 40).
        bw.Write((byte)'B'); bw.Write((byte)'M'); bw.Write(54 + iRow * h); bw.Write(0); bw.Write(54);
        // The 40-byte info header: its size, width, positive height, one plane, 24 bits per pixel,
        // and 24 zero bytes for compression, image size, resolution and palette counts.
        bw.Write(40); bw.Write(w); bw.Write(h); bw.Write((short)1); bw.Write((short)24); bw.Write(new byte[24]);
        // Every byte of the pixel data, padding included, is 180.
        bw.Write(Enumerable.Repeat((byte)180, iRow * h).ToArray());
        return sPath;
    }

    /// <summary>
    /// Builds a meter with the given title, type Stromzähler and start quantity 10, and returns the
    /// screen after Save.
    /// </summary>
    static string AddMeter(Phone phone, string sTitle) =>
        phone.Run("tap 3", "type txtTitle " + sTitle, "pick cboCategory Stromzähler", "type txtStartQuantity 10", "tap Save");

    [Fact]
    public void TreeExpandsCollapsesAndSelectionEnablesShowAndReportsForAMeterOnly()
    {
        var phone = new Phone();
        // The first tap on 9:1 collapses the group node and the second expands it again.
        Assert.DoesNotContain("Beispiel-Zähler", phone.Send("tap 9:1"));
        Assert.Contains("Beispiel-Zähler", phone.Send("tap 9:1"));
        Assert.Contains("toolbar: [1] Edit  [2] Reports (disabled)", phone.Send("select Gruppe 1"));
        // Stripping carriage returns lets the match on "\n" hold under either line-ending
        // convention.
        Assert.Contains("toolbar: [1] Show  [2] Reports\n", phone.Send("select Beispiel-Zähler").Replace("\r", ""));
    }

    [Fact]
    public void AddStoresMeterWithNewTypeNewGroupAndFirstVersion()
    {
        var phone = new Phone();
        // Item 2 of cboCategory opens the free-text type field, filled by txtCategory.
        phone.Run("tap 3", "type txtTitle Wasser", "pick cboCategory 2", "type txtCategory Wasserzähler", "type txtStartQuantity 12.5",
            "type txtMeterNr W-77", "date dprInstallTime 2024-01-15", "time tprInstallTime 08:30", "pick cboCountDirection 2");
        // Item 2 of cboGroup opens a page for a new group, and saving it returns with that group
        // picked.
        Assert.Contains("(MeterGroupEditPage)", phone.Send("pick cboGroup 2"));
        Assert.Contains("picker cboGroup: Keller ", phone.Run("type txtTitle Keller", "tap Save"));
        string s = phone.Run("type txtDescription Kalt", "tap Save");
        Assert.Contains("[11] Keller", s);
        Assert.Contains("[12] Wasser", s);
        // Item 2 of the count-direction picker is stored as CountDesc 1.
        Assert.Equal("Wasser|Wasserzähler|Kalt|1|Keller", Query(phone, "SELECT m.Title||'|'||Category||'|'||m.Description||'|'||CountDesc||'|'||g.Title FROM MeterMaster_T m JOIN MeterGroup_T g ON g.Group_ID = m.Group_ID WHERE Meter_Id = 5").Single());
        // substr keeps the first 16 characters of InstallTime, the date and the time down to
        // minutes.
        Assert.Equal("1|W-77|12.5|2024-01-15T08:30", Query(phone, "SELECT VersionNr||'|'||MeterNr||'|'||StartQuantity||'|'||substr(InstallTime,1,16) FROM MeterVersion_T WHERE Meter_Id = 5").Single());
    }

    [Fact]
    public void ValidationRefusesMissingNameMissingTypeAndStartQuantityThatIsNoNumber()
    {
        var phone = new Phone();
        phone.Run("tap 3", "type txtStartQuantity 10");
        // The checks run in order, name, then type, then a start quantity that parses as a number,
        // and each alert is closed with OK.
        Assert.Contains("Bitte geben Sie einen Zählernamen ein.", phone.Send("tap Save"));
        phone.Run("answer OK", "type txtTitle Strom");
        Assert.Contains("Bitte legen Sie den Zählertyp fest.", phone.Send("tap Save"));
        phone.Run("answer OK", "pick cboCategory Stromzähler", "type txtStartQuantity abc");
        Assert.Contains("Bitte geben Sie eine gültige Zahl ein.", phone.Send("tap Save"));
        Assert.Contains("(MeterMasterEditPage)", phone.Send("answer OK"));
        // Only the example meter exists, so no refused form was saved.
        Assert.Equal("1", Query(phone, "SELECT count(*) FROM MeterMaster_T").Single());
    }

    [Fact]
    public void EditSavesAndBackWithChangesAsksWhetherToSave()
    {
        var phone = new Phone();
        phone.Run("select Beispiel-Zähler", "tap Show");
        Assert.Contains("(MeterMasterEditPage)", phone.Send("tap Edit"));
        // Save on the edit page returns to the readings page it was opened from.
        Assert.Contains("(MeterReadingsPage)", phone.Run("type txtMeterNr X-1", "tap Save"));
        phone.Run("tap Edit", "type txtTitle Strom Haus");
        // Back with unsaved changes asks before leaving; Yes saves and the readings page shows the
        // new title.
        Assert.Contains("Wollen Sie Ihre Änderungen speichern?", phone.Send("back"));
        Assert.Contains("==== Strom Haus ====", phone.Send("answer Yes"));
        // The join yields one row because only the example meter, with one version, exists.
        Assert.Equal("Strom Haus|X-1", Query(phone, "SELECT Title||'|'||MeterNr FROM MeterMaster_T JOIN MeterVersion_T USING (Meter_Id)").Single());
    }

    [Fact]
    public void DeleteAsksThenRemovesTheMeterRowNotAGroupWithTheSameId()
    {
        var phone = new Phone();
        // three new groups A2..A4: A4 has the id of the example meter (4) and comes before it in the tree
        phone.Run("tap 3", "pick cboGroup 2", "type txtTitle A2", "tap Save", "pick cboGroup 2", "type txtTitle A3", "tap Save",
            "pick cboGroup 2", "type txtTitle A4", "tap Save", "tap Cancel", "select Beispiel-Zähler", "tap Show");
        Assert.Contains("Wollen Sie 'Beispiel-Zähler' wirklich löschen?", phone.Send("tap Delete"));
        string s = phone.Send("answer Yes");
        // The group A4, whose id equals the meter's, stays in the tree.
        Assert.Contains("[11] A4", s);
        Assert.DoesNotContain("Beispiel-Zähler", s);
        // Deletion sets DELETION_TIME and leaves the row in the table.
        Assert.Single(Query(phone, "SELECT 1 FROM MeterMaster_T WHERE Meter_Id = 4 AND DELETION_TIME IS NOT NULL"));
    }

    [Fact]
    public void GroupsSaveAddDeleteAndRefuseAUsedName()
    {
        var phone = new Phone();
        // Tapping 1 with a group selected opens the group edit page.
        Assert.Contains("(MeterGroupEditPage)", phone.Run("select Gruppe 1", "tap 1"));
        Assert.Contains("[9] Haus ", phone.Run("type txtTitle Haus", "type txtDescription EG", "tap Save"));
        // A new group made from the meter page may not reuse the name Haus.
        phone.Run("tap 3", "pick cboGroup 2", "type txtTitle Haus");
        Assert.Contains("A group named 'Haus' already exists.", phone.Send("tap Save"));
        Assert.Contains("[9] Garage ", phone.Run("answer OK", "type txtTitle Garage", "tap Save", "tap Cancel"));
        Assert.Contains("Do you really want to delete group 'Garage'", phone.Run("select Garage", "tap 1", "tap Delete"));
        Assert.DoesNotContain("Garage", phone.Send("answer Yes"));
        // substr(DELETION_TIME,1,0) is '' for a set time and null otherwise, so a deleted row ends
        // in x and a live one in nothing: the renamed first group reads "Haus|EG|", the deleted
        // Garage "Garage||x".
        Assert.Equal(new[] { "Haus|EG|", "Garage||x" }, Query(phone, "SELECT Title||'|'||ifnull(Description,'')||'|'||ifnull(substr(DELETION_TIME,1,0)||'x','') FROM MeterGroup_T ORDER BY Group_ID"));
    }

    [Fact]
    public void PicturesFromCameraAndAlbumReachTheFileTableAndTheViewer()
    {
        var phone = new Phone();
        phone.Run("tap 3", "type txtTitle Gas", "pick cboCategory Stromzähler", "type txtStartQuantity 3");
        Assert.Contains("(ImageSelectPage)", phone.Send("tap Set picture"));
        phone.Run("tap abbTakePicture", "photo " + Picture(phone, 40, 30), "tap Save", "select Gas", "tap Show");
        string sPhoto = Query(phone, "SELECT Filename FROM File_SYS_T").Single();
        Assert.Equal(new FileInfo(phone.LocalFile(sPhoto)).Length.ToString(), Query(phone, "SELECT length(Filedata) FROM File_SYS_T").Single()); // the whole photo, not an empty copy
        Assert.Equal("ms-appdata:///local/" + sPhoto, Query(phone, "SELECT ImagePath FROM MeterMaster_T WHERE Meter_Id = 5").Single());
        Assert.Contains("==== Gas ====  (ImageViewPage)\n  image imgImage (pinch to zoom): " + phone.LocalFile(sPhoto), phone.Send("tap imgImagePath").Replace("\r", ""));
        phone.Run("back", "tap Edit", "tap imgImagePath x2", "tap abbSelectFromAlbum", "photo " + Picture(phone, 3000, 1000), "tap Save");
        string sAlbum = Query(phone, "SELECT Filename FROM File_SYS_T").Single();  // the replaced photo left the table
        Assert.NotEqual(sPhoto, sAlbum);
        // The album picture is read as JPEG segments: starting after the two-byte start marker,
        // each segment is skipped by its big-endian length, which counts its own two length bytes,
        // until a baseline (C0) or progressive (C2) frame header.
        byte[] b = File.ReadAllBytes(phone.LocalFile(sAlbum));
        int i = 2;
        while (b[i + 1] != 0xC0 && b[i + 1] != 0xC2) i += 2 + (b[i + 2] << 8 | b[i + 3]);
        // In the frame header the height sits at offsets 5 and 6 and the width at 7 and 8; 3000 x
        // 1000 brought to a width of 2048 gives 1000 * 2048 / 3000 = 682.67, cut to 682.
        Assert.Equal((2048, 682), (b[i + 7] << 8 | b[i + 8], b[i + 5] << 8 | b[i + 6])); // scaled to the 2048 the meter page asks
        phone.Run("tap Edit", "tap Set picture", "tap abbRemove", "tap Save");
        // Removing the picture also removes its row from the file table, and ImagePath falls back
        // to DefaultMeter.png.
        Assert.Empty(Query(phone, "SELECT Filename FROM File_SYS_T"));
        Assert.Equal("ms-appdata:///local/DefaultMeter.png", Query(phone, "SELECT ImagePath FROM MeterMaster_T WHERE Meter_Id = 5").Single());
    }
}
