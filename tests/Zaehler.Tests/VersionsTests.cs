/*
 * Tests the meter replacement pages by driving a Phone with text commands and checking the screen
 * text it returns. Meter builds a new meter with readings and opens its versions page. AddVersion,
 * Rows and SaveRefused are shared steps that the tests combine. Rows turns list rows into plain
 * strings so whole rows can be compared in screen order. The validation tests read the alert part
 * of the screen and then answer it, so the edit page stays open for the next input.
 */
using System.Text.RegularExpressions;

namespace Zaehler.Tests;

public class VersionsTests
{
    // A new user's meter "Wasser" (meter no. A1, installed 2024-01-01 08:00) with readings ("quantity date", 09:00),
    // ending on its versions page (readings page, menu "Meter replacement").
    static Phone Meter(string sDirection = "Ascending", string sStart = "100", params string[] readings)
    {
        var phone = new Phone();
        phone.Run("tap \"Zähler erfassen\"", "type txtTitle Wasser", "pick cboCategory Stromzähler",
            "type txtStartQuantity " + sStart, "type txtMeterNr A1", "date dprInstallTime 2024-01-01",
            "time tprInstallTime 08:00", "pick cboCountDirection " + sDirection, "pick cboGroup Gruppe 1",
            "tap Save", "select Wasser", "tap Show");
        // Without given readings, two defaults at 150 and 200 are entered; each "quantity date"
        // string is split on its space into the quantity and date fields.
        foreach (string[] r in (readings.Length == 0 ? new[] { "150 2024-03-01", "200 2024-06-01" } : readings).Select(s => s.Split(' ')))
            phone.Run("tap Add", "type txtMeterQuantity " + r[0], "date dprReadingTime " + r[1], "time tprReadingTime 09:00", "tap Save");
        Assert.Contains("(MeterVersionsPage)", phone.Send("tap \"Meter replacement\""));
        return phone;
    }

    // The meter is replaced on 2024-07-01 10:00 by meter no. B2 starting at 0; back on the versions page.
    static string AddVersion(Phone phone) => phone.Run("tap Add", "type txtMeterNr B2", "type txtStartQuantity 0",
        "date dprInstallTime 2024-07-01", "time tprInstallTime 10:00", "tap Save");

    /// <summary>
    /// Captures the text after a four-space indent and a bracketed index at a line start; Multiline
    /// makes ^ and $ match per line, so each row becomes one string without its index.
    /// </summary>
    static string[] Rows(string sScreen) => Regex.Matches(sScreen, @"^    \[\d+\] (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

    // Tries to save and returns the alert's text; answers it.
    static string SaveRefused(Phone phone)
    {
        string s = phone.Send("tap Save");
        Assert.Contains("(MeterVersionEditPage)", s);
        phone.Send("answer OK");
        // Cuts from the alert marker to the end; if no alert were shown, IndexOf gives -1 and
        // Substring throws, so the test fails.
        return s.Substring(s.IndexOf("---- alert"));
    }

    [Fact]
    public void MeterReplacementShowsTheMeterAndItsVersions()
    {
        string s = Meter().Screen;
        Assert.Contains("Meter no. A1", s);
        Assert.Contains("Start quantity: 100", s);
        Assert.Equal(new[] { "1 | A1 | 01/01/2024 08:00 | 100.00" }, Rows(s));
    }

    [Fact]
    public void AddVersionProposesTheNextNumberNowAndSavesIt()
    {
        var phone = Meter();
        string s = phone.Send("tap Add");
        Assert.Contains("txtVersionNr: 2", s);
        // The proposed install date is today, so it is compared against DateTime.Today in the
        // field's format.
        Assert.Contains("dprInstallTime: " + DateTime.Today.ToString("yyyy-MM-dd"), s);
        s = AddVersion(phone);
        // The newer version is listed first, and the meter header switches to its number.
        Assert.Equal(new[] { "2 | B2 | 07/01/2024 10:00 | 0.00", "1 | A1 | 01/01/2024 08:00 | 100.00" }, Rows(s));
        Assert.Contains("Meter no. B2", s);
    }

    [Fact]
    public void EditVersionStoresTheChangeAndTheFirstReadingsConsumption()
    {
        var phone = Meter();
        // With one version, item 3 on the list is that version, and as the only version it offers
        // no Delete.
        string s = phone.Send("select 3");
        Assert.DoesNotContain("Delete", s);
        s = phone.Run("type txtMeterNr A1x", "type txtStartQuantity 90", "tap Save");
        Assert.Equal(new[] { "1 | A1x | 01/01/2024 08:00 | 90.00" }, Rows(s));
        // The first reading's consumption follows the new start quantity: 150 - 90 = 60.
        Assert.Contains("03/01/2024 09:00 | 1 | 150.00 | 60.00", Rows(phone.Send("back")));
    }

    [Fact]
    public void DeleteShowsOnlyOnTheLastOfSeveralVersionsAndAsksFirst()
    {
        var phone = Meter();
        AddVersion(phone);
        // With two versions, item 4 is the older version 1 and item 3 is version 2, so only item 3
        // shows Delete.
        Assert.DoesNotContain("Delete", phone.Send("select 4"));
        phone.Send("tap Cancel");
        Assert.Contains("Delete", phone.Send("select 3"));
        Assert.Contains("Do you really want to delete version 2 of meter 'Wasser'?", phone.Send("tap Delete"));
        // Answering No keeps both version rows.
        Assert.Equal(2, Rows(phone.Run("answer No", "tap Cancel")).Length);
        string s = phone.Run("select 3", "tap Delete", "answer Yes");
        Assert.Equal(new[] { "1 | A1 | 01/01/2024 08:00 | 100.00" }, Rows(s));
    }

    [Fact]
    public void NewVersionChecksShowTheirMessageAndSaveNothing()
    {
        var phone = Meter();
        phone.Send("tap Add");
        // The checks run in order: empty quantity, non-number, install time not after version 1's,
        // and install time before version 1's last reading on 06/01.
        Assert.Contains("Bitte geben Sie einen Zählerstand ein.", SaveRefused(phone));
        phone.Send("type txtStartQuantity abc");
        Assert.Contains("Bitte geben Sie eine gültige Zahl ein.", SaveRefused(phone));
        phone.Run("type txtStartQuantity 0", "date dprInstallTime 2023-12-01");
        Assert.Contains("nach dem Einbauzeitpunkt der vorherigen Zählerversion (01/01/2024 08:00:00)", SaveRefused(phone));
        phone.Send("date dprInstallTime 2024-05-01");
        Assert.Contains("nicht vor der letzten Ablesezeit der vorherigen Zählerversion (06/01/2024 09:00:00)", SaveRefused(phone));
        // A single row after Cancel shows that no refused save stored a version.
        Assert.Single(Rows(phone.Send("tap Cancel")));
    }

    [Fact]
    public void StoredVersionChecksShowTheirMessageAndSaveNothing()
    {
        var phone = Meter();
        AddVersion(phone);
        phone.Run("select 4", "date dprInstallTime 2024-08-01");
        // Moving version 1 past version 2's install time is refused, as is moving it after the
        // first reading on 03/01.
        Assert.Contains("vor dem Einbauzeitpunkt der nachfolgenden Zählerversion (07/01/2024 10:00:00)", SaveRefused(phone));
        phone.Send("date dprInstallTime 2024-04-01");
        Assert.Contains("vor der Ablesezeit der ersten Zählerablesung (03/01/2024 09:00:00)", SaveRefused(phone));
        phone.Run("date dprInstallTime 2024-01-01", "type txtStartQuantity 160");
        // A start of 160 above the first reading of 150 is refused for this meter.
        Assert.Contains("nicht höher sein als der Zählerstand der ersten Ablesung (150)", SaveRefused(phone));
        Assert.Contains("1 | A1 | 01/01/2024 08:00 | 100.00", Rows(phone.Send("tap Cancel")));
    }

    [Theory]
    [InlineData("2", "nicht niedriger sein als der Zählerstand der ersten Ablesung (900)")]
    [InlineData("3", null)]
    public void StartQuantityFollowsTheCountDirection(string sDirection, string sMessage)
    {
        var phone = Meter(sDirection, "1000", "900 2024-03-01");
        // A start of 800 below the first reading of 900 is refused for "2" and stored for "3".
        string s = phone.Run("select 3", "type txtStartQuantity 800", "tap Save");
        if (sMessage == null)
            Assert.Equal(new[] { "1 | A1 | 01/01/2024 08:00 | 800.00" }, Rows(s));
        else
            Assert.Contains(sMessage, s);
    }

    [Fact]
    public void ReadingsAfterAVersionsInstallTimeShowItsNumber()
    {
        var phone = Meter();
        AddVersion(phone);
        // This reading lies exactly at version 2's install time of 10:00.
        phone.Run("back", "tap Add", "type txtMeterQuantity 210", "date dprReadingTime 2024-07-01", "time tprReadingTime 10:00", "tap Save");
        string[] rows = Rows(phone.Run("tap Add", "type txtMeterQuantity 5", "date dprReadingTime 2024-07-01", "time tprReadingTime 10:01", "tap Save"));
        // At 10:01 the reading belongs to version 2, so 5 - 0 = 5; at 10:00 it stays with version
        // 1, so 210 - 200 = 10.
        Assert.Equal("07/01/2024 10:01 | 2 | 5.00 | 5.00", rows[0]);
        Assert.Equal("07/01/2024 10:00 | 1 | 210.00 | 10.00", rows[1]);
    }
}
