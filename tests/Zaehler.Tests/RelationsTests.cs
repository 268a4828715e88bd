using SQLite;

namespace Zaehler.Tests;

public class RelationsTests
{
    // Two meters installed 1 Jan 2024 at 0, read on the first of Feb..May: monthly use Jan..Apr
    // Gas 100,150,80,170 and Wasser 50,50,40,100.
    static Phone TwoMeters()
    {
        var phone = new Phone();
        Meter(phone, "Gas", 100, 250, 330, 500);
        Meter(phone, "Wasser", 50, 100, 140, 240);
        return phone;
    }

    static void Meter(Phone phone, string sName, params int[] readings)
    {
        phone.Run("tap \"Zähler erfassen\"", $"type txtTitle {sName}", "pick cboCategory Stromzähler", "type txtStartQuantity 0",
            "date dprInstallTime 2024-01-01", "time tprInstallTime 00:00", "tap Save", $"select {sName}", "tap Show");
        for (int i = 0; i < readings.Length; i++)
            phone.Run("tap Add", $"type txtMeterQuantity {readings[i]}", $"date dprReadingTime 2024-{i + 2:00}-01", "time tprReadingTime 00:00", "tap Save");
        phone.Send("back");
    }

    // Adds a relation from the list page; with bSum the second meter goes to 1b, else to the divisor.
    static string Add(Phone phone, string sTitle, string sMeter1, string sMeter2, bool bSum = false) =>
        phone.Run("tap Relations", "tap abbNew", $"type txtTitle {sTitle}", "pick cboType " + (bSum ? "Sum" : "Quotient"),
            $"pick cboMeter1_Id {sMeter1}", $"pick {(bSum ? "cboMeter1b_Id" : "cboMeter2_Id")} {sMeter2}", "type txtDescription Note", "tap Save");

    static int Relations(Phone phone)
    {
        using var db = new SQLiteConnection(phone.LocalFile("Zaehler.db3"));
        return db.ExecuteScalar<int>("select count(*) from MeterRelation_T where DELETION_TIME is null");
    }

    [Fact]
    public void ListShowsEachRelationsTitleMetersAndNote()
    {
        var phone = TwoMeters();
        Add(phone, "Q", "Gas", "Wasser");
        string s = phone.Send("back");
        Assert.Contains("(MeterRelationsPage)", s);
        Assert.Contains("Q | Gas | Wasser | Note", s);
    }

    [Fact]
    public void AddShowsMissingTitleAndMeterAndSavesOnlyWhenComplete()
    {
        var phone = TwoMeters();
        phone.Run("tap Relations", "tap abbNew");
        Assert.Contains("Bitte geben Sie einen Namen ein.", phone.Send("tap Save"));
        phone.Run("answer OK", "type txtTitle S", "pick cboType Sum");
        Assert.DoesNotContain("cboMeter2_Id", phone.Screen);
        Assert.Contains("Bitte legen Sie einen Zähler fest.", phone.Run("pick cboMeter1_Id Gas", "tap Save"));
        Assert.Equal(0, Relations(phone));
        string s = phone.Run("answer OK", "pick cboMeter1b_Id Wasser", "tap Save");
        Assert.Contains("==== S ====  (MeterRelationChartPage)", s);
        Assert.Equal(1, Relations(phone));
        Assert.Contains("S | Gas + Wasser", phone.Send("back"));
    }

    [Fact]
    public void SelectingARelationOpensItsChartTabFirstAndItsEditTabSecond()
    {
        var phone = TwoMeters();
        Add(phone, "Q", "Gas", "Wasser");
        string s = phone.Run("back", "select Q");
        Assert.Contains("(MeterRelationChartPage)", s);
        Assert.Contains("Relations *  [3] Edit", s);
        Assert.Contains("cboMeter2_Id: Wasser", phone.Send("tab Edit"));
    }

    [Fact]
    public void EditTabSaveStoresTheChangeAndTheChartShowsNewFigures()
    {
        var phone = TwoMeters();
        Add(phone, "Q", "Gas", "Wasser");
        string s = phone.Run("tab Edit", "type txtTitle Q2", "pick cboMeter1_Id Wasser", "pick cboMeter2_Id Gas", "tap Save");
        Assert.Contains("==== Q2 ====  (MeterRelationChartPage)", s);
        Assert.Contains("Label=Apr, Value=0.59", s);
        Assert.Contains("Q2 | Wasser | Gas | Note", phone.Send("back"));
    }

    // The share of the PDF pauses and resumes the app; the chart page skips only that one appearance.
    [Fact]
    public void EditSavedAfterAPdfShowsTheNewFiguresOnTheChartTab()
    {
        var phone = TwoMeters();
        Add(phone, "Q", "Gas", "Wasser");
        phone.Send("tap abbCreatePDF");
        Assert.Contains("Label=Apr, Value=0.59", phone.Run("tab Edit", "pick cboMeter1_Id Wasser", "pick cboMeter2_Id Gas", "tap Save"));
    }

    [Fact]
    public void DeleteAsksThenRemovesTheRelationFromTheList()
    {
        var phone = TwoMeters();
        Add(phone, "Q", "Gas", "Wasser");
        Assert.Contains("Wollen Sie 'Q' wirklich löschen?", phone.Run("tab Edit", "tap abbDelete"));
        string s = phone.Send("answer Yes");
        Assert.Contains("(MeterRelationsPage)", s);
        Assert.DoesNotContain("Q | Gas", s);
        Assert.Equal(0, Relations(phone));
    }

    [Fact]
    public void PdfIsCreatedFromTheChartAndFromTheList()
    {
        var phone = TwoMeters();
        Add(phone, "Q", "Gas", "Wasser");
        phone.Send("tap abbCreatePDF");
        phone.Run("pick cboStatistic Liste", "tap abbCreatePDF");
        var chart = ReadingChartTests.Pdf(Path.Combine(phone.Folder, "sdcard", "Documents", "Q Letzte 12 Monate.pdf"));
        Assert.True(chart.iPages == 1 && chart.image != null && chart.sText.Contains("(Q)"));
        Assert.Contains("(April 2024 ", ReadingChartTests.Pdf(Path.Combine(phone.Folder, "sdcard", "Documents", "Q Liste.pdf")).sText);
        Assert.Contains(phone.Events, e => e.Contains("Q Liste.pdf"));
    }

    [Fact]
    public void ListPdfHasTheNewest36MonthsNewestFirst()
    {
        // Wasser read every 4 months from Dec 2022 on: 44 months to July 2026.
        var phone = new Phone(purchased: true);
        phone.Run("tap 3", "type txtTitle Wasser", "pick cboCategory Stromzähler", "type txtStartQuantity 0",
            "date dprInstallTime 2022-12-01", "time tprInstallTime 00:00", "tap Save", "select Wasser", "tap Show");
        for (int i = 1; i <= 11; i++)
            phone.Run("tap Add", $"type txtMeterQuantity {100 * i}", "date dprReadingTime " + new DateTime(2022, 12, 1).AddMonths(4 * i).ToString("yyyy-MM-dd"), "time tprReadingTime 00:00", "tap Save");
        phone.Run("back", "tap Relations", "tap abbNew", "type txtTitle S", "pick cboType Sum", "pick cboMeter1_Id Wasser",
            "pick cboMeter1b_Id Beispiel-Zähler", "tap Save", "pick cboStatistic Liste", "tap abbCreatePDF");
        string sText = ReadingChartTests.Pdf(phone.LocalFile("S Liste.pdf")).sText;
        var rows = System.Text.RegularExpressions.Regex.Matches(sText, @"\((\w+ \d{4}) ").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(36, rows.Count);
        Assert.Equal(("July 2026", "August 2023"), (rows[0], rows[35]));
    }

    // Gas / Wasser month by month, the first common month (January) included; the list shows the
    // change to the previous month; per day and year averages follow the same quotient.
    [Fact]
    public void QuotientDividesEachMonthFromTheFirstCommonMonthOn()
    {
        var phone = TwoMeters();
        string s = Add(phone, "Q", "Gas", "Wasser");
        Assert.Contains("Label=Jan, Value=2\n      Label=Feb, Value=3\n      Label=Mar, Value=2\n      Label=Apr, Value=1.7", s.Replace("\r", ""));
        Assert.Contains("lblChangeToLastMonth: -15.00 %", phone.Send("pick cboStatistic Liste"));
        Assert.Contains("Label=30., Value=1.7", phone.Send("pick cboStatistic Monatsstatistik"));
        Assert.Contains("Label=2024, Value=2.175", phone.Send("pick cboStatistic Jahressummen"));
    }

    [Fact]
    public void SumAddsTheMetersMonthByMonth()
    {
        var phone = TwoMeters();
        string s = Add(phone, "S", "Gas", "Wasser", bSum: true);
        Assert.Contains("Label=Jan, Value=150\n      Label=Feb, Value=200\n      Label=Mar, Value=120\n      Label=Apr, Value=270", s.Replace("\r", ""));
        Assert.Contains("Label=2024, Value=740", phone.Send("pick cboStatistic Jahressummen"));
    }

    // Nord from Dec 2024 at 1 a day, Süd from June 2023 at 2 a day, both read on 1 Dec 2026: relations whose
    // first meter starts later than Süd. Sum years: 2023 Süd 214 days, 2024 Süd 366 + Nord 31 days, 2025 3 x 365,
    // 2026 3 x 334 (to November); quotient (Nord + Süd) / Süd is 1 before December 2024, then 1.5.
    [Fact]
    public void RelationWhoseFirstMeterStartsLaterKeepsItsMonthsInTimeOrder()
    {
        var phone = new Phone();
        foreach (var (sName, sInstall, iQuantity) in new[] { ("Nord", "2024-12-01", 730), ("Süd", "2023-06-01", 2558) })
            phone.Run("tap \"Zähler erfassen\"", $"type txtTitle {sName}", "pick cboCategory Stromzähler", "type txtStartQuantity 0",
                $"date dprInstallTime {sInstall}", "time tprInstallTime 00:00", "tap Save", $"select {sName}", "tap Show", "tap Add",
                $"type txtMeterQuantity {iQuantity}", "date dprReadingTime 2026-12-01", "time tprReadingTime 00:00", "tap Save", "back");
        Add(phone, "S", "Nord", "Süd", bSum: true);
        string s = phone.Send("pick cboStatistic Jahressummen").Replace("\r", "");
        Assert.Contains("Label=2023, Value=428\n      Label=2024, Value=763\n      Label=2025, Value=1095\n      Label=2026, Value=1002\n", s);
        s = phone.Run("back", "tap abbNew", "type txtTitle Q", "pick cboType Quotient", "pick cboMeter1_Id Nord", "pick cboMeter1b_Id Süd",
            "pick cboMeter2_Id Süd", "tap Save", "pick cboStatistic Jahresstatistik", "pick dprYear 2024").Replace("\r", "");
        Assert.Contains("Label=Jan, Value=1\n", s);
        Assert.Contains("Label=Nov, Value=1\n      Label=Dec, Value=1.5\n", s);
    }

    // Meters from 1 January 2025 read on the first of the month, G and H replaced by a new meter (a month without
    // values): G Jan 100, (replaced 1 March) Mar 200, Apr 100; H Jan 10, Feb 28, (replaced 1 April) Apr 40;
    // C 1 a day from Jan 10 to May 31; B Jan 10, Feb 28. Only the same month is summed or divided; a month of one
    // meter alone keeps its value in a sum and is 0 in a quotient.
    [Fact]
    public void SumAndQuotientPairOnlyTheSameMonthsOfMetersWithMonthsMissing()
    {
        var phone = new Phone();
        // "MM:quantity" is a reading on the first of month MM, "RMM" the replacement on that day.
        foreach (var (sName, sSteps) in new[] { ("G", "02:100 R03 04:200 05:300"), ("H", "02:10 03:38 R04 05:40"), ("C", "02:10 06:130"), ("B", "02:10 03:38") })
        {
            phone.Run("tap \"Zähler erfassen\"", $"type txtTitle {sName}", "pick cboCategory Stromzähler", "type txtStartQuantity 0",
                "date dprInstallTime 2025-01-01", "time tprInstallTime 00:00", "tap Save", $"select {sName}", "tap Show");
            foreach (string sStep in sSteps.Split(' '))
                phone.Run(sStep[0] == 'R'
                    ? new[] { "tap \"Meter replacement\"", "tap Add", "type txtMeterNr B2", "type txtStartQuantity 0", $"date dprInstallTime 2025-{sStep[1..]}-01", "time tprInstallTime 00:00", "tap Save", "back" }
                    : new[] { "tap Add", $"type txtMeterQuantity {sStep[3..]}", $"date dprReadingTime 2025-{sStep[..2]}-01", "time tprReadingTime 00:00", "tap Save" });
            phone.Send("back");
        }
        Assert.Contains("Label=Jan, Value=110\n      Label=Feb, Value=28\n      Label=Mar, Value=200\n      Label=Apr, Value=140\n",
            Add(phone, "S", "G", "H", bSum: true).Replace("\r", ""));
        Assert.Contains("Label=Jan, Value=110\n      Label=Feb, Value=28\n      Label=Mar, Value=231\n      Label=Apr, Value=130\n      Label=May, Value=31\n",
            phone.Run("back", "tap abbNew", "type txtTitle T", "pick cboType Sum", "pick cboMeter1_Id G", "pick cboMeter1b_Id C", "tap Save").Replace("\r", ""));
        Assert.Contains("Label=Jan, Value=110\n      Label=Feb, Value=28\n      Label=Mar, Value=200\n      Label=Apr, Value=100\n",
            phone.Run("back", "tap abbNew", "type txtTitle U", "pick cboType Sum", "pick cboMeter1_Id G", "pick cboMeter1b_Id B", "tap Save").Replace("\r", ""));
        Assert.Contains("Label=Jan, Value=10\n      Label=Mar, Value=0\n      Label=Apr, Value=2.5\n",
            phone.Run("back", "tap abbNew", "type txtTitle Q", "pick cboType Quotient", "pick cboMeter1_Id G", "pick cboMeter2_Id H", "tap Save").Replace("\r", ""));
    }

    // P installed 10 March 2023 at noon, 10 a day, read on 1 April 2023, 1 March and 1 April 2024; A 2 a day in both
    // Marches, read on the first of each month. Their sum has each day of March 2023 once, in order: A alone up to
    // the 9th, half a day of P on the 10th, then both.
    [Fact]
    public void SumMonthStatisticAddsTheSameDaysOfAMeterThatStartsLater()
    {
        var phone = new Phone();
        foreach (var (sName, sInstall, readings) in new[] { ("P", "2023-03-10 12:00", new[] { ("2023-04-01", 215), ("2024-03-01", 3565), ("2024-04-01", 3875) }),
            ("A", "2023-01-01 00:00", new[] { ("2023-03-01", 59), ("2023-04-01", 121), ("2024-03-01", 791), ("2024-04-01", 853) }) })
        {
            phone.Run("tap \"Zähler erfassen\"", $"type txtTitle {sName}", "pick cboCategory Stromzähler", "type txtStartQuantity 0",
                $"date dprInstallTime {sInstall[..10]}", $"time tprInstallTime {sInstall[11..]}", "tap Save", $"select {sName}", "tap Show");
            foreach (var (sDate, iQuantity) in readings)
                phone.Run("tap Add", $"type txtMeterQuantity {iQuantity}", $"date dprReadingTime {sDate}", "time tprReadingTime 00:00", "tap Save");
            phone.Send("back");
        }
        Add(phone, "S", "P", "A", bSum: true);
        string sMarch2023 = "(Line):\n" + string.Concat(Enumerable.Range(1, 31).Select(d => $"      Label={d:00}., Value={(d < 10 ? 2 : d == 10 ? 7 : 12)}\n"));
        Assert.Contains("series March 2023 " + sMarch2023 + "    series March 2024", phone.Send("pick cboStatistic Monatsstatistik").Replace("\r", ""));
        Assert.EndsWith("series  " + sMarch2023.TrimEnd(), phone.Send("pick dprYear 2023").Replace("\r", "").TrimEnd());
    }

    [Fact]
    public void BackAfterEditingASavedRelationAgainAsksToSave()
    {
        var phone = TwoMeters();
        Add(phone, "Q", "Gas", "Wasser");
        phone.Run("tab Edit", "type txtTitle Q2", "tap Save");
        Assert.Contains("Wollen Sie Ihre Änderungen speichern?", phone.Run("tab Edit", "type txtTitle Q3", "back"));
    }
}
