/*
 * Tests a meter's chart and list reports, on screen and as PDF, with generated monthly readings.
 * ChartPage builds the meter on a purchased phone and leaves it on the chart page; Points reduces
 * each chart series in the screen text to label=value pairs; Pdf takes the written PDF apart with
 * regular expressions and DeflateStream to count pages and get its text and image bytes.
 * Statistics are chosen by item number in cboStatistic, and dprYear and dprMonth pick the period.
 */
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace Zaehler.Tests;

public class ReadingChartTests
{
    // A meter installed (start 0) on the 1st of sInstall 00:00, with a reading on the 1st 00:00 every iStep months
    // after it, each iStep months adding 100 + 10 * (number of the reading); then its chart page.
    static Phone ChartPage(string sInstall, int iReadings, int iStep = 1)
    {
        var phone = new Phone(purchased: true);
        phone.Run("tap 3", "type txtTitle Wasser", "pick cboCategory Stromzähler", "type txtStartQuantity 0",
            "date dprInstallTime " + sInstall, "time tprInstallTime 00:00", "tap Save", "select Wasser", "tap Show");
        DateTime d = DateTime.Parse(sInstall);
        for (int i = 0, q = 0; i < iReadings; i++)
        {
            // q is the running quantity, 100, 210, 330, ..., so reading i adds 100 + 10 * i.
            q += 100 + 10 * i;
            // The first reading lands iStep months after installation, not on the installation
            // day.
            d = d.AddMonths(iStep);
            phone.Run("tap Add", "type txtMeterQuantity " + q, "date dprReadingTime " + d.ToString("yyyy-MM-dd"), "time tprReadingTime 00:00", "tap Save");
        }
        Assert.Contains("(MeterReadingChartPage)", phone.Send("tap Reports"));
        return phone;
    }

    // Points of the screen's chart, "label=value" joined by spaces, one group per series.
    static string Points(string sScreen) =>
        string.Join(" | ", sScreen.Split("    series ").Skip(1).Select(s => string.Join(" ", Regex.Matches(s, @"Label=([^,]+), Value=(\S+)").Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value))));

    // The PDF's pages, its text streams (Latin-1) and the pixels of its image, if any.
    internal static (int iPages, string sText, byte[] image) Pdf(string sFile)
    {
        byte[] b = File.ReadAllBytes(sFile), image = null;
        // Latin-1 maps each byte to one character, so string positions are byte offsets into b.
        string s = Encoding.Latin1.GetString(b), sText = "";
        // Finds each stream keyword that directly follows the closing >> of a dictionary.
        foreach (Match m in Regex.Matches(s, @"(?<=>>\s*)stream\r?\n"))
        {
            // The dictionary text runs from the last " obj" before the stream up to the keyword.
            string sDict = s.Substring(s.LastIndexOf(" obj", m.Index), m.Index - s.LastIndexOf(" obj", m.Index));
            var ms = new MemoryStream();
            // Two bytes past the line break are skipped, the zlib header that DeflateStream does
            // not read; a stream that fails to inflate stays empty.
            try { new DeflateStream(new MemoryStream(b, m.Index + m.Length + 2, b.Length - m.Index - m.Length - 2), CompressionMode.Decompress).CopyTo(ms); }
            catch (InvalidDataException) { }
            // An image stream replaces the bytes of any earlier one; every other stream is
            // appended as text.
            if (sDict.Contains("/Image")) image = ms.ToArray(); else sText += Encoding.Latin1.GetString(ms.ToArray());
        }
        // \b keeps /Pages from being counted as a page.
        return (Regex.Matches(s, @"/Type\s*/Page\b").Count, sText, image);
    }

    [Fact]
    public void EachStatisticShowsTheConsumptionsOfTheReadings()
    {
        // Dec 2024 .. Jan 2026 consume 100, 110, ... 230.
        var phone = ChartPage("2024-12-01", 14);
        Assert.Contains("series  (Line):", phone.Screen);
        // The last 12 months end with January 2026, so December 2024 and January 2025 fall out.
        Assert.Equal("Feb=120 Mar=130 Apr=140 May=150 Jun=160 Jul=170 Aug=180 Sep=190 Oct=200 Nov=210 Dec=220 Jan=230", Points(phone.Screen));
        Assert.Equal("Jan=110 Feb=120 Mar=130 Apr=140 May=150 Jun=160 Jul=170 Aug=180 Sep=190 Oct=200 Nov=210 Dec=220",
            Points(phone.Run("pick cboStatistic 2", "pick dprYear 2025")));
        Assert.Equal("Nov=210 Dec=220 Jan=230", Points(phone.Send("pick dprMonth November")));
        Assert.Equal("Dec=100", Points(phone.Run("pick cboStatistic 3", "pick dprYear 2024")));
        // 2025 sums January 110 through December 220: 12 * (110 + 220) / 2 = 1980.
        Assert.Equal("2024=100 2025=1980 2026=230", Points(phone.Send("pick cboStatistic 5")));
        // With November still picked, the season runs November to October: 100 + 110 + ... + 200 =
        // 1650, then 210 + 220 + 230 = 660.
        Assert.Equal("2024/25=1650 2025/26=660", Points(phone.Send("pick cboStatistic 6")));
        // Calendar years ignore the picked month.
        Assert.Equal("2024=100 2025=1980 2026=230", Points(phone.Send("pick dprMonth January")));
    }

    [Fact]
    public void MonthStatisticAsColumnsShowsTheDaysBesideTheYearBefore()
    {
        var phone = ChartPage("2024-12-01", 14);
        // Setting 2 of cboChartSeriesType turns the series into bars.
        phone.Run("back", "back", "tap Settings", "pick cboChartSeriesType 2", "back", "select Wasser");
        // Statistic 4 spreads a month's consumption over its days: 230 / 31 = 7.42 a day, 110 / 31
        // = 3.55.
        string s = phone.Run("tap Reports", "pick cboStatistic 4", "pick dprMonth January");
        // January 2026 (230 in 31 days) first, then January 2025 (110).
        Assert.Matches(@"series January 2026 \(Bar\):\s+Label=01\., Value=7\.42(.|\n)*Label=31\., Value=7\.42\s+series January 2025 \(Bar\):\s+Label=01\., Value=3\.55", s);
        // Statistic 1 shows one unnamed series again.
        Assert.Contains("series  (Bar):", phone.Send("pick cboStatistic 1"));
    }

    [Fact]
    public void MonthsWithoutReadingsAroundFebruaryGetTheirShare()
    {
        // readings on 1 March (100) and 1 May (210): 59 days from 1 January, 61 days on to 1 May
        var phone = ChartPage("2025-01-01", 2, 2);
        string s = phone.Send("pick cboStatistic 7");
        // The 100 of 1 March is shared by days, January 100 * 31 / 59 = 52.54 and February 100 *
        // 28 / 59 = 47.46, while February's quantity is the reading's 100.
        Assert.Contains("February 2025 | 1 | 100.00 | 47.46", s);
        Assert.Contains("January 2025 | 1 | 52.54 | 52.54", s);
    }

    [Fact]
    public void SelectingAMonthOfTheListShowsItsChanges()
    {
        var phone = ChartPage("2024-12-01", 14);
        string s = phone.Send("pick cboStatistic 7");
        // The quantity is 100 + 110 + ... + 230 = 2310; against December 230 / 220 - 1 = 4.55 %,
        // against January 2025 230 / 110 - 1 = 109.09 %.
        Assert.Contains("[3] January 2026 | 1 | 2,310.00 | 230.00  *", s);
        Assert.Matches(@"lblChangeToLastMonth: 4.55 %(.|\n)*lblChangeToLastYearsMonth: 109.09 %", s);
        s = phone.Send("select 8");
        Assert.Contains("[8] August 2025 | 1 | 1,260.00 | 180.00  *", s);
        // August against July is 180 / 170 - 1 = 5.88 %; August 2024 has no data, so the year
        // change shows a dash.
        Assert.Matches(@"lblChangeToLastMonth: 5.88 %(.|\n)*lblChangeToLastYearsMonth: -\n", s);
    }

    [Fact]
    public void ChartPdfIsTheInvertedScreenWithTitleAndIsShared()
    {
        var phone = ChartPage("2024-12-01", 14);
        phone.Send("tap appbar_page_pdf.png");
        Assert.Contains("toast: Datei wurde erstellt und in Dokumente-Ordner kopiert: (Wasser Letzte 12 Monate.pdf).", phone.Events);
        // The PDF is written to the local folder, and its copy in sdcard/Documents is the one
        // shared.
        Assert.Contains($"share: Send to application/pdf {phone.Folder}/sdcard/Documents/Wasser Letzte 12 Monate.pdf", phone.Events);
        var (iPages, sText, image) = Pdf(phone.LocalFile("Wasser Letzte 12 Monate.pdf"));
        Assert.Equal(1, iPages);
        // The device's blank (white) screen, 1080 x 1920 RGB: black from the chart's top down.
        Assert.Equal(1080 * 1920 * 3, image.Length);
        Assert.Equal((255, 0), (image[0], image[^1]));
        // Text is matched as PDF string operands, (text) Tj, in the inflated content streams.
        Assert.Contains("(Wasser) Tj", sText);
        Assert.Contains("(Stromzähler) Tj", sText);
    }

    [Fact]
    public void ListPdfHasTheNewest36MonthsNewestFirst()
    {
        // A reading every 4 months: Dec 2022 .. Jul 2026 by month, 44 months.
        var phone = ChartPage("2022-12-01", 11, 4);
        phone.Run("pick cboStatistic 7", "tap appbar_page_pdf.png");
        Assert.Contains($"share: Send to application/pdf {phone.Folder}/sdcard/Documents/Wasser Liste.pdf", phone.Events);
        var (iPages, sText, _) = Pdf(phone.LocalFile("Wasser Liste.pdf"));
        // The 36 rows take two pages.
        Assert.Equal(2, iPages);
        // Each list row begins with a string operand "(Month yyyy ".
        var rows = Regex.Matches(sText, @"\((\w+ \d{4}) ").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(36, rows.Count);
        // Newest first: July 2026 back 35 months to August 2023, so the oldest 8 of the 44 months
        // are left out.
        Assert.Equal(("July 2026", "August 2023"), (rows[0], rows[35]));
    }
}
