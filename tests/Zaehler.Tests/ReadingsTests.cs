/*
 * Tests adding, editing and deleting readings of a meter and the checks and side effects around
 * them, all through Phone commands. MeterPage makes the meter Wasser (id 5, start 100 unless
 * given) and leaves the phone on its readings page, Add enters one reading at 10:00 from there,
 * and Chain reads back each live reading's quantity and consumption. The readings list numbers its
 * rows from 9, newest first, so "select 10" picks the second newest. Consumption is the quantity
 * minus the one before, the first against the version's start quantity, as the tests below work
 * out.
 */
namespace Zaehler.Tests;

public class ReadingsTests
{
    // A meter made as a user does: start quantity 100 (or as given), installed 2024-01-01 08:00; then its readings page.
    static Phone MeterPage(bool purchased = false, string sStart = "100", string sDirection = "1")
    {
        var phone = new Phone(purchased);
        // Item 1 of cboCountDirection counts upwards and item 2 downwards, as the descending test
        // shows.
        phone.Run("tap 3", "type txtTitle Wasser", "pick cboCategory Stromzähler", "type txtStartQuantity " + sStart,
            "date dprInstallTime 2024-01-01", "time tprInstallTime 08:00", "pick cboCountDirection " + sDirection, "tap Save",
            "select Wasser", "tap Show");
        return phone;
    }

    // From the readings page: Add, quantity, date (10:00), Save; the screen after.
    static string Add(Phone phone, string sQuantity, string sDate) =>
        phone.Run("tap Add", "type txtMeterQuantity " + sQuantity, "date dprReadingTime " + sDate, "time tprReadingTime 10:00", "tap Save");

    // Quantity:consumption of the meter's live readings in time order, from the database.
    static string Chain(Phone phone)
    {
        var db = new SQLite.SQLiteConnection(phone.LocalFile("Zaehler.db3"), false);
        // Only meter 5 is read, so readings of the example meter stay out of the chain.
        try { return string.Join(" ", db.QueryScalars<string>("SELECT MeterQuantity || ':' || Consumption FROM MeterReading_T WHERE Meter_Id = 5 AND DELETION_TIME Is Null ORDER BY ReadingTime")); }
        finally { db.Close(); }
    }

    [Fact]
    public void ShowListsTheMetersReadingsNewestFirst()
    {
        var phone = MeterPage();
        // Wasser:2 on the main page opens a new reading for Wasser directly; no time is typed, so
        // the list pattern accepts any time.
        phone.Run("back", "tap Wasser:2", "type txtMeterQuantity 150", "date dprReadingTime 2024-02-01", "tap Save",
            "tap Wasser:2", "type txtMeterQuantity 170", "date dprReadingTime 2024-03-01", "tap Save");
        string s = phone.Run("select Wasser", "tap Show");
        Assert.Contains("==== Wasser ====  (MeterReadingsPage)", s);
        Assert.Contains("Start quantity: 100", s);
        // 170 - 150 = 20 and 150 - 100 = 50.
        Assert.Matches(@"\[9\] 03/01/2024 \d\d:\d\d \| 1 \| 170.00 \| 20.00\s+\[10\] 02/01/2024 \d\d:\d\d \| 1 \| 150.00 \| 50.00", s);
    }

    [Fact]
    public void AddStoresTheReadingWithItsConsumption()
    {
        var phone = MeterPage();
        Assert.Contains("(MeterReadingEditPage)", phone.Send("tap Add"));
        string s = phone.Run("type txtMeterQuantity 150.5", "date dprReadingTime 2024-02-01", "time tprReadingTime 10:00", "tap Save");
        Assert.Contains("(MeterReadingsPage)", s);
        Assert.Contains("[9] 02/01/2024 10:00 | 1 | 150.50 | 50.50", s);
        // 150.5 - 100 = 50.5; the values are stored as real numbers, so 150 reads back as 150.0.
        Assert.Equal("150.5:50.5", Chain(phone));
    }

    [Fact]
    public void EditStoresTheChangeAndTheConsumptionsThatFollow()
    {
        var phone = MeterPage();
        Add(phone, "150", "2024-02-01");
        Add(phone, "170", "2024-03-01");
        // select 10 opens the February reading, the older of the two.
        Assert.Contains("entry txtMeterQuantity: \"150\"", phone.Send("select 10"));
        string s = phone.Run("type txtMeterQuantity 140", "tap Save");
        // Lowering it to 140 changes its own consumption to 140 - 100 = 40 and the next to 170 -
        // 140 = 30.
        Assert.Contains("[9] 03/01/2024 10:00 | 1 | 170.00 | 30.00", s);
        Assert.Contains("[10] 02/01/2024 10:00 | 1 | 140.00 | 40.00", s);
    }

    [Fact]
    public void DeleteAsksThenRemovesTheReadingAndTheNextFollows()
    {
        var phone = MeterPage();
        Add(phone, "150", "2024-02-01");
        Add(phone, "170", "2024-03-01");
        string s = phone.Run("select 10", "tap Delete");
        Assert.Contains("Do you really want to delete this reading (quantity 150) of meter 'Wasser'?", s);
        s = phone.Send("answer Yes");
        // With February gone, March counts from the start quantity: 170 - 100 = 70.
        Assert.Contains("[9] 03/01/2024 10:00 | 1 | 170.00 | 70.00", s);
        Assert.DoesNotContain("150.00", s);
    }

    [Fact]
    public void EachCheckShowsItsMessageAndSavesNothing()
    {
        var phone = MeterPage();
        Add(phone, "150", "2024-02-01");
        Add(phone, "170", "2024-03-01");
        phone.Send("tap Add");
        // The checks come in this order: quantity missing, quantity no number, a reading at the
        // same time, a time before installation, below the start quantity, below the previous
        // reading, above the following one.
        Assert.Contains("Bitte geben Sie einen Zählerstand ein.", phone.Send("tap Save"));
        Assert.Contains("Bitte geben Sie eine gültige Zahl ein.", phone.Run("answer OK", "type txtMeterQuantity abc", "tap Save"));
        Assert.Contains("Es gibt bereits eine Zählerablesung mit dieser Ablesezeit.", phone.Run("answer OK", "type txtMeterQuantity 160", "date dprReadingTime 2024-02-01", "time tprReadingTime 10:00", "tap Save"));
        Assert.Contains("Die Ablesezeit darf nicht vor dem Einbauzeitpunkt (01/01/2024 08:00:00) liegen.", phone.Run("answer OK", "date dprReadingTime 2023-12-01", "tap Save"));
        // 15 January lies between installation and the first reading, so 90 is checked against the
        // start of 100.
        Assert.Contains("nicht niedriger sein als beim Einbau des Zählers (100)", phone.Run("answer OK", "date dprReadingTime 2024-01-15", "type txtMeterQuantity 90", "tap Save"));
        Assert.Contains("nicht niedriger sein als bei der vorherigen Ablesung (150)", phone.Run("answer OK", "date dprReadingTime 2024-02-15", "type txtMeterQuantity 140", "tap Save"));
        // 15 February with 180 exceeds the following reading of 1 March.
        Assert.Contains("nicht höher sein als bei der nachfolgenden Ablesung (170)", phone.Run("answer OK", "type txtMeterQuantity 180", "tap Save"));
        Assert.Contains("(MeterReadingEditPage)", phone.Send("answer OK"));
        // Every refused save left the two readings and their consumptions untouched.
        Assert.Equal("150.0:50.0 170.0:20.0", Chain(phone));
    }

    [Fact]
    public void ADescendingMeterChecksTheOtherWay()
    {
        var phone = MeterPage(sStart: "1000", sDirection: "2");
        // Counting down, the consumption is stored negative, 900 - 1000 = -100, and shown on
        // screen without the sign.
        Assert.Contains("| 1 | 900.00 | 100.00", Add(phone, "900", "2024-02-01"));
        Add(phone, "800", "2024-03-01");
        // The limits swap: a reading may not rise above the start or the previous reading, nor
        // fall below the next.
        Assert.Contains("nicht höher sein als der Anfangsstand (1000)", Add(phone, "1100", "2024-01-15"));
        Assert.Contains("nicht höher sein als bei der vorherigen Ablesung (900)", phone.Run("answer OK", "type txtMeterQuantity 950", "date dprReadingTime 2024-02-15", "tap Save"));
        Assert.Contains("nicht niedriger sein als bei der nachfolgenden Ablesung (800)", phone.Run("answer OK", "type txtMeterQuantity 700", "tap Save"));
        phone.Send("answer OK");
        Assert.Equal("900.0:-100.0 800.0:-100.0", Chain(phone));
    }

    [Fact]
    public void EditCannotMoveAReadingPastAMeterReplacement()
    {
        var phone = MeterPage();
        Add(phone, "170", "2024-03-01");
        // The replacement adds version 2 starting at 5 on 1 April; back returns to the readings
        // page.
        phone.Run("tap \"Meter replacement\"", "tap Add", "type txtStartQuantity 5", "date dprInstallTime 2024-04-01", "time tprInstallTime 00:00", "tap Save", "back");
        // The May reading belongs to version 2 and counts from its start: 25 - 5 = 20.
        Assert.Contains("| 2 | 25.00 | 20.00", Add(phone, "25", "2024-05-01"));
        // select 10 is the March reading of version 1; moving it to 15 April would put it after
        // the replacement.
        string s = phone.Run("select 10", "date dprReadingTime 2024-04-15", "tap Save");
        Assert.Contains("Die Ablesezeit muss vor dem Zeitpunkt des Zählerwechsels (04/01/2024 00:00:00) liegen.", s);
    }

    [Fact]
    public void TheFlashlightLightsANewReadingOnlyAndGoesOffOnLeaving()
    {
        var phone = MeterPage();
        phone.Run("tap Settings", "toggle optFlashlight", "back");
        phone.Send("tap Add");
        // With the flashlight setting on, opening a new reading switches the light on.
        Assert.Equal("flashlight: on", phone.Events.Last());
        phone.Send("tap Cancel");
        Assert.Equal("flashlight: off", phone.Events.Last());
        Add(phone, "150", "2024-02-01");
        phone.Run("select 9", "back");
        // Only the two Add pages lit it, each with one on and one off; opening the existing
        // reading and going back added no event.
        Assert.Equal(4, phone.Events.Count(e => e.StartsWith("flashlight")));
    }

    [Fact]
    public void TheFullVersionAsksForAStoreReviewOnTheFifthNewReading()
    {
        var phone = MeterPage(purchased: true);
        for (int i = 1; i <= 4; i++)
            Add(phone, (100 + i * 10).ToString(), "2024-02-0" + i);
        Assert.DoesNotContain(phone.Events, e => e.Contains("review"));
        Add(phone, "150", "2024-02-05");
        // The fifth new reading brings the review request.
        Assert.Equal("review: the store asks for a review", phone.Events.Last());
        Add(phone, "160", "2024-02-06");
        // The sixth brings none, so the request comes once.
        Assert.Single(phone.Events, e => e.Contains("review"));
        // The usage counter is kept in the preferences file under the device folder and counts all
        // six new readings.
        Assert.Contains("UsageCounter=6", File.ReadAllText(Path.Combine(phone.Folder, "essentials-preferences.txt")));
    }

    [Fact]
    public void ConsumptionsFollowAcrossInsertEditAndDelete()
    {
        var phone = MeterPage();
        Add(phone, "150", "2024-02-01");
        Add(phone, "170", "2024-03-01");
        Add(phone, "200", "2024-04-01");
        Add(phone, "160", "2024-02-15");
        // Inserting 160 on 15 February splits the step: 160 - 150 = 10 and 170 - 160 = 10.
        Assert.Equal("150.0:50.0 160.0:10.0 170.0:10.0 200.0:30.0", Chain(phone));
        // select 12 is the oldest, 1 February; at 140 it gives 140 - 100 = 40 and 160 - 140 = 20.
        phone.Run("select 12", "type txtMeterQuantity 140", "tap Save");
        Assert.Equal("140.0:40.0 160.0:20.0 170.0:10.0 200.0:30.0", Chain(phone));
        // Deleting it makes 15 February count from the start: 160 - 100 = 60.
        phone.Run("select 12", "tap Delete", "answer Yes");
        Assert.Equal("160.0:60.0 170.0:10.0 200.0:30.0", Chain(phone));
        // With three readings left, select 10 is 1 March; deleting it gives 200 - 160 = 40.
        phone.Run("select 10", "tap Delete", "answer Yes");
        Assert.Equal("160.0:60.0 200.0:40.0", Chain(phone));
    }

    [Fact]
    public void AfterTenReadingsTheTrialOffersThePurchaseAndNoReadingPage()
    {
        var phone = MeterPage();
        // The example meter first gets a reading dated 2030 through the main-page shortcut.
        phone.Run("back", "tap Beispiel-Zähler:2", "type txtMeterQuantity 5", "date dprReadingTime 2030-01-01", "tap Save", "select Wasser", "tap Show");
        for (int i = 1; i <= 10; i++)
            Assert.Contains("(MeterReadingsPage)", Add(phone, (100 + i * 10).ToString(), $"2024-02-{i:00}"));
        string s = phone.Send("tap Add");
        // The next Add shows the trial alert instead of the reading page.
        Assert.Contains("---- alert: Trial limit expired ----", s);
        Assert.Contains("Buy the app?", s);
        s = phone.Send("answer Yes");
        // Yes tries the purchase, which fails with a No Internet event and leaves the readings
        // page open.
        Assert.Contains("No Internet", phone.Events.Last());
        Assert.Contains("(MeterReadingsPage)", s);
        // The main-page shortcut checks the limit too.
        Assert.Contains("Buy the app?", phone.Run("back", "tap Wasser:2"));
        // Answering No does not open the reading page.
        Assert.DoesNotContain("(MeterReadingEditPage)", phone.Send("answer No"));
    }
}
