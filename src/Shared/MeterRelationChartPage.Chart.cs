/*
 * Builds the consumption chart and reading list for a meter relation page, driven by the statistic
 * type chosen in cboStatistic and the year and month pickers. FillCombos fills those pickers from
 * DefaultViewModel.StatisticValues, so the statistic values must be loaded before it runs.
 * LoadChartContents then either shows the list, whose selection handler fills the month and year
 * change labels, or turns the statistic values into DataPoint series for LineChart. For the month
 * statistic it first loads per-day data for the meters of both groups. It divides the first
 * group's per-day values by the second group's, day by day. SetUI moves the pickers in the grid
 * when the page switches between portrait and landscape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using VELROREN;
using VELROREN.ViewModels;
using VELROREN.Controls;
using Shared.ViewModels;

using Xamarin.Forms;
using System.Globalization;

namespace Shared
{
    public partial class MeterRelationChartPage : ContentPage
    {
        #region chart specific methods

        #region base methods

        /// <summary>
        /// Reads the statistic type from the UniqueId of the selected cboStatistic entry, not from
        /// its position, and sets dDate as the reference date for that type. It sets picker
        /// visibility, then either fills the list or builds one or two series for LineChart. The
        /// no-data label and the PDF button's enabled state follow whether there is anything to
        /// show. Any exception goes to AppGlobal.ErrorHandler, and the chart then stays hidden
        /// because it is only made visible at the end.
        /// </summary>
        private async Task LoadChartContents()
        {
            try
            {
                DateTime dDate;
                DataPointCollection chartItems = new DataPointCollection();
                DataPointCollection chartItems2 = new DataPointCollection();
                bool bAllYears = false;
                bool bShowYearSelection = false;
                bool bShowMonthSelection = false;
                bool bMonthStatistic = false;
                bool bShowList = false;

                dDate = new DateTime();

                int iYear = 0;
                int iFilterType = 0;
                // An id that does not parse leaves iFilterType at 0, which matches no case, so
                // dDate keeps its default value.
                int.TryParse(((ItemViewModel)cboStatistic.SelectedItem).UniqueId, out iFilterType);

                switch (iFilterType)
                {
                    case 1:     // Letzte 12 Monate
                        dDate = DateTime.Today;
                        try
                        {
                            // Takes the newest reading time as the end of the 12-month window;
                            // with no readings First throws, the empty catch swallows it and dDate
                            // stays today.
                            var orderedStatisticValues = from r in DefaultViewModel.StatisticValues orderby r.ReadingTime descending select r;
                            dDate = orderedStatisticValues.First().ReadingTime;
                        }
                        catch { }
                        break;

                    case 2:     // Jahr
                        bShowYearSelection = true;

                        // Needs a selected year; an index of -1 throws here and ends in the outer
                        // catch.
                        if (int.TryParse(dprYear.Items[dprYear.SelectedIndex], out iYear))
                        {
                            // The last second of the chosen year, so the later window (dDate minus
                            // one year, dDate] covers exactly that calendar year, e.g. 2023 gives
                            // readings after 2022-12-31 23:59:59 up to 2023-12-31 23:59:59.
                            dDate = new DateTime(iYear, 12, 31, 23, 59, 59);
                        }
                        break;

                    case 3:     // Monat
                        bShowMonthSelection = true;
                        bShowYearSelection = true;
                        bMonthStatistic = true;

                        //load data for correct month for Indicator "Tagesverbrauch"
                        if (int.TryParse(dprYear.Items[dprYear.SelectedIndex], out iYear))
                        {
                            // dprMonth is filled January first, so SelectedIndex 0 means month 1.
                            dDate = new DateTime(iYear, dprMonth.SelectedIndex + 1, 1);
                        }

                        // Per-day data is loaded for the selected month's date before the chart is
                        // built, so the month view always reflects freshly loaded meter values.
                        await DefaultViewModel.LoadData(Item.Meter1_Id, true, dDate);
                        MeterViewModel addViewModel;
                        // The b, c and d meters of the first group are each loaded for the same
                        // date and passed with DefaultViewModel to AddData and AddDataPerDay; a
                        // zero id skips that meter.
                        if (Item.Meter1b_Id > 0)
                        {
                            addViewModel = new MeterViewModel();
                            await addViewModel.LoadData(Item.Meter1b_Id, true, dDate);
                            AddData(DefaultViewModel, addViewModel);
                            AddDataPerDay(DefaultViewModel, addViewModel);
                            addViewModel = null;
                        }
                        if (Item.Meter1c_Id > 0)
                        {
                            addViewModel = new MeterViewModel();
                            await addViewModel.LoadData(Item.Meter1c_Id, true, dDate);
                            AddData(DefaultViewModel, addViewModel);
                            AddDataPerDay(DefaultViewModel, addViewModel);
                            addViewModel = null;
                        }
                        if (Item.Meter1d_Id > 0)
                        {
                            addViewModel = new MeterViewModel();
                            await addViewModel.LoadData(Item.Meter1d_Id, true, dDate);
                            AddData(DefaultViewModel, addViewModel);
                            AddDataPerDay(DefaultViewModel, addViewModel);
                            addViewModel = null;
                        }
                        // The second group is only used when Meter2_Id is set; its own b, c and d
                        // meters are passed with addViewModel in the same way before CalculateData
                        // runs on it.
                        if (Item.Meter2_Id > 0)
                        {
                            addViewModel = new MeterViewModel();
                            await addViewModel.LoadData(Item.Meter2_Id, true, dDate);
                            if (Item.Meter2b_Id > 0)
                            {
                                MeterViewModel addViewModel2 = new MeterViewModel();
                                await addViewModel2.LoadData(Item.Meter2b_Id, true, dDate);
                                AddData(addViewModel, addViewModel2);
                                AddDataPerDay(addViewModel, addViewModel2);
                                addViewModel2 = null;
                            }
                            if (Item.Meter2c_Id > 0)
                            {
                                MeterViewModel addViewModel2 = new MeterViewModel();
                                await addViewModel2.LoadData(Item.Meter2c_Id, true, dDate);
                                AddData(addViewModel, addViewModel2);
                                AddDataPerDay(addViewModel, addViewModel2);
                                addViewModel2 = null;
                            }
                            if (Item.Meter2d_Id > 0)
                            {
                                MeterViewModel addViewModel2 = new MeterViewModel();
                                await addViewModel2.LoadData(Item.Meter2d_Id, true, dDate);
                                AddData(addViewModel, addViewModel2);
                                AddDataPerDay(addViewModel, addViewModel2);
                                addViewModel2 = null;
                            }
                            CalculateData(addViewModel);

                            //merge StatisticPerDayValues
                            if (DefaultViewModel.StatisticPerDayValues.Count == addViewModel.StatisticPerDayValues.Count)
                            {
                                // Divides each per-day value of the first group by the value at
                                // the same index of the second group, e.g. 12.0 and 4.0 give 3.0.
                                // If either value is 0 the result is 0. If the two lists differ in
                                // length, the first list is cleared instead, which leads to the
                                // no-data label.
                                int iCount1 = 0;
                                foreach (ReadingItemViewModel rivm in DefaultViewModel.StatisticPerDayValues)
                                {
                                    if (rivm.Consumption != 0 && addViewModel.StatisticPerDayValues[iCount1].Consumption != 0)
                                        rivm.Consumption = rivm.Consumption / addViewModel.StatisticPerDayValues[iCount1].Consumption;
                                    else
                                        rivm.Consumption = 0;
                                    iCount1 += 1;
                                }
                            }
                            else
                                DefaultViewModel.StatisticPerDayValues.Clear();

                            //merge StatisticPerDay2Values
                            if (DefaultViewModel.StatisticPerDay2Values.Count == addViewModel.StatisticPerDay2Values.Count)
                            {
                                // Same index-by-index division for the second per-day series,
                                // which feeds the previous-year curve.
                                int iCount1 = 0;
                                foreach (ReadingItemViewModel rivm in DefaultViewModel.StatisticPerDay2Values)
                                {
                                    if (rivm.Consumption != 0 && addViewModel.StatisticPerDay2Values[iCount1].Consumption != 0)
                                        rivm.Consumption = rivm.Consumption / addViewModel.StatisticPerDay2Values[iCount1].Consumption;
                                    else
                                        rivm.Consumption = 0;
                                    iCount1 += 1;
                                }
                            }
                            else
                                DefaultViewModel.StatisticPerDay2Values.Clear();

                            addViewModel = null;
                        }
                        break;

                    case 4:     // Jahre, alle
                        dDate = DateTime.Today;
                        bAllYears = true;
                        break;

                    case 5:     // Liste
                        bShowList = true;
                        // The template and source are set only while ItemsSource is still null, so
                        // later visits to the list keep the first query.
                        if (lstMeterReadings.ItemsSource == null)
                        {
                            lstMeterReadings.ItemTemplate = CreateConsumptionItemTemplate();
                            // Newest readings first in the list.
                            lstMeterReadings.ItemsSource = from r in DefaultViewModel.StatisticValues orderby r.ReadingTime descending select r;
                        }
                        break;

                    case 6:     // ab Monat, Jahr
                        bShowMonthSelection = true;
                        bShowYearSelection = true;
                        if (int.TryParse(dprYear.Items[dprYear.SelectedIndex], out iYear))
                        {
                            // Twelve months starting at the chosen month: March 2023 gives
                            // 2023-03-01, then one year on minus one second, 2024-02-29 23:59:59,
                            // so the window runs from March 2023 to February 2024.
                            dDate = new DateTime(iYear, dprMonth.SelectedIndex + 1, 1);
                            dDate = dDate.AddYears(1).AddSeconds(-1);
                        }
                        break;

                    // Unlike case 4 this shows the month picker, which selects the month at which
                    // each yearly period starts.
                    case 7:     // Jahre, ab
                        bShowMonthSelection = true;
                        dDate = DateTime.Today;
                        bAllYears = true;
                        break;
                }

                // The chart stays hidden until the new series is assigned at the end, or for good
                // if an early return or exception happens.
                LineChart.IsVisible = false;

                if (bShowMonthSelection)
                    dprMonth.IsVisible = true;
                else
                    dprMonth.IsVisible = false;

                if (bShowYearSelection)
                    dprYear.IsVisible = true;
                else
                    dprYear.IsVisible = false;

                if (bShowList)
                {
                    // With no statistic values the list grid is hidden and the PDF button
                    // disabled.
                    if (DefaultViewModel.StatisticValues.Count == 0)
                    {
                        grdMeterReadings.IsVisible = false;
                        lblNoStatisticData.IsVisible = true;
                        abbCreatePDF.IsEnabled = false;
                        return;
                    }

                    grdMeterReadings.IsVisible = true;
                    lblNoStatisticData.IsVisible = false;
                    abbCreatePDF.IsEnabled = true;
                    try
                    {
                        if (lstMeterReadings.SelectedItem == null)
                        {
                            lstMeterReadings.SelectedItem = DefaultViewModel.StatisticValues.Last();    //activates lstMeterReadings_ItemSelected
                        }
                        // Keeps the selected reading in view; errors from selecting or scrolling
                        // are ignored so the list stays visible.
                        lstMeterReadings.ScrollTo(lstMeterReadings.SelectedItem, ScrollToPosition.End, true);

                    }
                    catch { }
                    return;
                }
                else
                {
                    grdMeterReadings.IsVisible = false;

                    // Groups StatisticValues into one point per year or per yearly period.
                    if (bAllYears)
                    {
                        double dSumm = 0;
                        int iCounter = 0;
                        iYear = 0;
                        // Without a second meter group the points are yearly sums; with one, each
                        // point is the mean of the entries in that period. E.g. 10 and 20 in 2020
                        // give 30 as a sum or 15 as a mean.
                        bool bCountMonthEntries = (Item.Meter2_Id == 0);

                        if (!bShowMonthSelection || dprMonth.SelectedIndex == 0)    // ohne Monatsauswahl oder von Jan bis Dez
                        {
                            bool bShortDisplay = false;
                            if (DefaultViewModel.StatisticValues.Count > 0)
                            {
                                // Uses the first and last entries to measure the span, so the
                                // values are expected in ascending time order; more than 9 years
                                // between them switches to two-digit labels, "2019" to "19".
                                if (DefaultViewModel.StatisticValues.Last().ReadingTime.Year - DefaultViewModel.StatisticValues.First().ReadingTime.Year > 9)
                                {
                                    bShortDisplay = true;
                                }
                            }

                            string sYear = "";
                            // Groups consecutive entries with the same year; a year that reappears
                            // after another year would start a separate point.
                            foreach (ReadingItemViewModel rivm in DefaultViewModel.StatisticValues)
                            {
                                if (iYear == 0)
                                    iYear = rivm.ReadingTime.Year;

                                if (rivm.ReadingTime.Year == iYear)
                                {
                                    dSumm += rivm.Consumption;
                                    iCounter += 1;
                                }
                                else
                                {
                                    if (bShortDisplay)
                                        sYear = iYear.ToString().Substring(2);
                                    else
                                        sYear = iYear.ToString();

                                    if (bCountMonthEntries)
                                        chartItems.Add(new DataPoint(sYear, dSumm));
                                    else if (iCounter > 0)
                                        chartItems.Add(new DataPoint(sYear, dSumm / iCounter));
                                    // The entry that ends a year opens the next group with its own
                                    // value and a count of 1.
                                    dSumm = rivm.Consumption;
                                    iCounter = 1;
                                    iYear = rivm.ReadingTime.Year;
                                }
                            }
                            // The last group is only added when its sum is not zero, so a final
                            // period totalling exactly 0 gets no point.
                            if (dSumm != 0)
                            {
                                if (bShortDisplay)
                                    sYear = iYear.ToString().Substring(2);
                                else
                                    sYear = iYear.ToString();

                                if (bCountMonthEntries)
                                    chartItems.Add(new DataPoint(sYear, dSumm));
                                else if (iCounter > 0)
                                    chartItems.Add(new DataPoint(sYear, dSumm / iCounter));
                            }
                        }
                        else   // von Feb bis Nov
                        {
                            // Periods run from the chosen month to the month before it in the next
                            // year. The labels become two-digit when the span exceeds 5 years, a
                            // lower limit than the calendar-year branch.
                            int iMonth = dprMonth.SelectedIndex + 1;
                            bool bShortDisplay = false;
                            if (DefaultViewModel.StatisticValues.Count > 0)
                            {
                                if (DefaultViewModel.StatisticValues.Last().ReadingTime.Year - DefaultViewModel.StatisticValues.First().ReadingTime.Year > 5)
                                {
                                    bShortDisplay = true;
                                }
                            }

                            string sYear = "";
                            foreach (ReadingItemViewModel rivm in DefaultViewModel.StatisticValues)
                            {
                                // The first entry fixes the starting period: with April chosen, a
                                // first reading in January 2020 belongs to the period starting in
                                // April 2019, so iYear becomes 2019.
                                if (iYear == 0)
                                {
                                    iYear = rivm.ReadingTime.Year;
                                    if (rivm.ReadingTime.Month < iMonth)
                                        iYear -= 1;
                                }

                                // An entry belongs to the current period if it is in iYear from
                                // the start month on, or in iYear + 1 before the start month.
                                if (rivm.ReadingTime.Year == iYear && rivm.ReadingTime.Month >= iMonth)
                                {
                                    dSumm += rivm.Consumption;
                                    iCounter += 1;
                                }
                                else if (rivm.ReadingTime.Year == (iYear + 1) && rivm.ReadingTime.Month < iMonth)
                                {
                                    dSumm += rivm.Consumption;
                                    iCounter += 1;
                                }
                                else
                                {
                                    // Period labels look like "2019/20", or "19/20" in the short
                                    // form.
                                    if (bShortDisplay)
                                        sYear = iYear.ToString().Substring(2) + "/" + (iYear + 1).ToString().Substring(2);
                                    else
                                        sYear = iYear.ToString() + "/" + (iYear + 1).ToString().Substring(2);

                                    if (bCountMonthEntries)
                                        chartItems.Add(new DataPoint(sYear, dSumm));
                                    else if (iCounter > 0)
                                        chartItems.Add(new DataPoint(sYear, dSumm / iCounter));
                                    dSumm = rivm.Consumption;
                                    iCounter = 1;
                                    // The entry that breaks the period starts the next one at its
                                    // own year, e.g. April 2020 opens "2020/21".
                                    iYear = rivm.ReadingTime.Year;
                                }
                            }
                            if (dSumm != 0)     // letzten Datensatz hinzufügen
                            {
                                if (bShortDisplay)
                                    sYear = iYear.ToString().Substring(2) + "/" + (iYear + 1).ToString().Substring(2);
                                else
                                    sYear = iYear.ToString() + "/" + (iYear + 1).ToString().Substring(2);

                                if (bCountMonthEntries)
                                    chartItems.Add(new DataPoint(sYear, dSumm));
                                else if (iCounter > 0)
                                    chartItems.Add(new DataPoint(sYear, dSumm / iCounter));
                            }
                        }
                    }
                    else
                    {
                        if (bMonthStatistic)
                        {
                            // One point per day of the selected month, labelled with the day
                            // number and rounded to two decimals.
                            foreach (ReadingItemViewModel rivm in from r in DefaultViewModel.StatisticPerDayValues where r.ReadingTime >= dDate && r.ReadingTime < dDate.AddMonths(1) select r)
                            {
                                chartItems.Add(new DataPoint(rivm.ReadingTime.ToString("dd."), Math.Round(rivm.Consumption,2)));
                            }

                            // The same month one year earlier, taken from the second per-day
                            // series, as the comparison curve.
                            foreach (ReadingItemViewModel rivm in from r in DefaultViewModel.StatisticPerDay2Values where r.ReadingTime >= dDate.AddYears(-1) && r.ReadingTime < dDate.AddYears(-1).AddMonths(1) select r)
                            {
                                chartItems2.Add(new DataPoint(rivm.ReadingTime.ToString("dd."), Math.Round(rivm.Consumption, 2)));
                            }
                        }
                        else
                        {
                            // Monthly values in the 12 months ending at dDate, labelled with the
                            // abbreviated month name of the current culture.
                            foreach (ReadingItemViewModel rivm in from r in DefaultViewModel.StatisticValues where r.ReadingTime > dDate.AddYears(-1) && r.ReadingTime <= dDate select r)
                            {
                                chartItems.Add(new DataPoint(rivm.ReadingTime.ToString("MMM"), Math.Round(rivm.Consumption,2)));
                            }
                        }
                    }

                    // Without points the no-data label shows, the PDF button is disabled and the
                    // chart stays hidden.
                    if (chartItems == null || chartItems.Count == 0)
                    {
                        lblNoStatisticData.IsVisible = true;
                        abbCreatePDF.IsEnabled = false;
                        return;
                    }

                    string colorBlue = "#FF4586D8";
                    string colorLightBlue = "#add8e6";  // light blue
                    string colorYellow = "#ffdc0b";     // yellow

                    lblNoStatisticData.IsVisible = false;
                    abbCreatePDF.IsEnabled = true;
                    LineChart.Series.Clear();
                    // The spacing of 14 is reset on every run because the comparison series below
                    // lowers it to 6.
                    LineChart.Spacing = 14;
                    SeriesCollection newData = new SeriesCollection();

                    // Values other than 0 and 1 add no series, so the chart is shown empty.
                    switch (_iChartSeriesType)
                    {
                        case 0:     // line
                            newData.Add(new Series { Color = Color.FromHex(colorBlue), Type = ChartType.Line, Points = chartItems });
                            if (bMonthStatistic && chartItems2.Count > 0)
                            {
                                Color chartColor = Color.FromHex(colorYellow);
                                newData[0].Legend = dDate.ToString("MMMM yyyy");
                                // The previous-year line is inserted in front of the current
                                // month's line; both series get "MMMM yyyy" legends for their
                                // month.
                                newData.Insert (0, new Series { Color = chartColor, Type = ChartType.Line, Points = chartItems2, 
                                    Legend = dDate.AddYears(-1).ToString("MMMM yyyy") }) ;
                                LineChart.Spacing = 6;
                            }
                            break;

                        case 1:     // bar
                            newData.Add(new Series { Color = Color.FromHex(colorBlue), Type = ChartType.Bar, Points = chartItems });
                            if (bMonthStatistic && chartItems2.Count > 0)
                            {
                                newData[0].Legend = dDate.ToString("MMMM yyyy");
                                // In the bar chart the previous-year bars follow the current
                                // month's bars, in light blue.
                                newData.Add( new Series { Color = Color.FromHex(colorLightBlue), Type = ChartType.Bar, Points = chartItems2,
                                    Legend = dDate.AddYears(-1).ToString("MMMM yyyy") }) ;
                                LineChart.Spacing = 6;
                            }
                            break;
                    }

                    // Places the pickers for the current orientation before the chart is shown.
                    SetUI();

                    LineChart.IsVisible = true;
                    LineChart.Series = newData;
                }
                return;

            }

            catch (Exception exp)
            { AppGlobal.ErrorHandler(exp); }
            return;
        }

        /// <summary>
        /// Fills the change labels for the selected reading by comparing its consumption with the
        /// readings one month and one year earlier. Nothing is shown when the selection is cleared,
        /// and the change grid is hidden on any error.
        /// </summary>
        private void lstMeterReadings_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem != null)
                {
                    ReadingItemViewModel rivm = (ReadingItemViewModel)e.SelectedItem;

                    // Both colours start as the caption colour, which remains when the change is
                    // small or no comparison exists.
                    Color colorChangeToLastMonth = lblChangeToLastMonthCaption.TextColor;
                    Color colorChangeToLastYearsMonth = lblChangeToLastMonthCaption.TextColor;
                    var comparisonReadings = new List<ReadingItemViewModel>();
                    // Adding a day, shifting, then subtracting a day maps month-end dates to the
                    // previous month-end, e.g. 2023-03-31 gives 2023-02-28 rather than a date in
                    // March.
                    DateTime dVormonat = rivm.ReadingTime.AddDays(1).AddMonths(-1).AddDays(-1);
                    // The same step for the year: 2024-02-29 becomes 2023-02-28.
                    DateTime dVorjahresmonat = rivm.ReadingTime.AddDays(1).AddYears(-1).AddDays(-1);

                    grdChange.IsVisible = true;
                    // Only a reading whose time equals the computed date exactly counts as a
                    // comparison; otherwise the label shows "-".
                    comparisonReadings = (from r in DefaultViewModel.StatisticValues where r.ReadingTime == dVormonat select r).ToList();
                    if (comparisonReadings.Count() > 0)
                    {
                        // Relative change, e.g. 110 against 100 gives 0.1, shown as 10 % by the
                        // "P" format. A comparison value of 0 yields infinity or NaN as double
                        // division, not an exception.
                        double dValue = (rivm.Consumption - comparisonReadings.First().Consumption) / comparisonReadings.First().Consumption;
                        lblChangeToLastMonth.Text = dValue.ToString("P");
                        // Rises of at least 0.5 % turn red, falls of at least 0.5 % turn lime;
                        // anything in between keeps the caption colour.
                        if (dValue >= 0.005)
                            colorChangeToLastMonth = Color.Red;
                        if (dValue <= -0.005)
                            colorChangeToLastMonth = Color.Lime;
                    }
                    else
                        lblChangeToLastMonth.Text = "-";
                    lblChangeToLastMonth.TextColor = colorChangeToLastMonth;

                    comparisonReadings = (from r in DefaultViewModel.StatisticValues where r.ReadingTime == dVorjahresmonat select r).ToList();
                    if (comparisonReadings.Count() > 0)
                    {
                        double dValue = (rivm.Consumption - comparisonReadings.First().Consumption) / comparisonReadings.First().Consumption;
                        lblChangeToLastYearsMonth.Text = dValue.ToString("P");
                        if (dValue >= 0.005)
                            colorChangeToLastYearsMonth = Color.Red;
                        if (dValue <= -0.005)
                            colorChangeToLastYearsMonth = Color.Lime;
                    }
                    else
                        lblChangeToLastYearsMonth.Text = "-";
                    lblChangeToLastYearsMonth.TextColor = colorChangeToLastYearsMonth;
                }
                else
                {
                    // A cleared selection hides the change grid.
                    grdChange.IsVisible = false;
                }
            }
            catch (Exception exp)
            {
                AppGlobal.ErrorHandler(exp);
                grdChange.IsVisible = false;
            }
        }

        /// <summary>
        /// Fills the statistic, year and month pickers; the year range depends on
        /// DefaultViewModel.StatisticValues being loaded first.
        /// </summary>
        private void FillCombos()
        {
            try
            {
                List<ItemViewModel> items = new List<ItemViewModel>();
                ItemViewModel statisticItem = null;

                // The display order 1, 6, 2, 3, 4, 7, 5 differs from the ids, so code must go by
                // UniqueId, not by position.
                statisticItem = new ItemViewModel { UniqueId = "1", Title = mdlFunctions.Literal("Letzte 12 Monate", "LitStatisticLast12Months") };
                items.Add(statisticItem);

                statisticItem = new ItemViewModel { UniqueId = "6", Title = mdlFunctions.Literal("12 Monate ab", "LitStatistic12MonthsFrom") };
                items.Add(statisticItem);

                statisticItem = new ItemViewModel { UniqueId = "2", Title = mdlFunctions.Literal("Jahresstatistik", "LitStatisticYear") };
                items.Add(statisticItem);

                statisticItem = new ItemViewModel { UniqueId = "3", Title = mdlFunctions.Literal("Monatsstatistik", "LitStatisticMonth") };
                items.Add(statisticItem);

                statisticItem = new ItemViewModel { UniqueId = "4", Title = mdlFunctions.Literal("Jahressummen", "LitStatisticYears") };
                items.Add(statisticItem);

                statisticItem = new ItemViewModel { UniqueId = "7", Title = mdlFunctions.Literal("Jahressummen ab", "LitStatisticYearsFrom") };
                items.Add(statisticItem);

                statisticItem = new ItemViewModel { UniqueId = "5", Title = mdlFunctions.Literal("Liste", "LitStatisticList") };
                items.Add(statisticItem);

                cboStatistic.ItemsSource = items.AsEnumerable();
                // Starts on "last 12 months", the entry with id 1.
                cboStatistic.SelectedIndex = 0;

                //fill year combobox
                dprYear.Items.Clear();
                // Falls back to ten years before today when there are no readings, since First
                // throws on an empty list and the empty catch keeps this value.
                int iStartYear = DateTime.Today.Year - 10;
                try
                {
                    var orderedStatisticValues = from r in DefaultViewModel.StatisticValues orderby r.ReadingTime select r;
                    iStartYear = orderedStatisticValues.First().ReadingTime.Year;
                }
                catch { }

                // One entry per year from the earliest reading year up to the current year, in
                // ascending order.
                for (int iCounter = iStartYear; iCounter <= DateTime.Today.Year; iCounter++)
                {
                    dprYear.Items.Add(iCounter.ToString());
                }

                //fill month combobox
                List<ItemViewModel> months = new List<ItemViewModel>();
                for (int iCounter = 1; iCounter <= 12; iCounter++)
                {
                    // Month names in the current culture, January first; UniqueId holds the month
                    // number from 1 to 12.
                    months.Add(new ItemViewModel { UniqueId = iCounter.ToString(), Title = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(iCounter) });
                }
                dprMonth.ItemsSource = months.AsEnumerable();
            }
            catch (Exception exp)
            { AppGlobal.ErrorHandler(exp); }
            return;
        }

        /// <summary>
        /// Moves dprMonth and dprYear only when the orientation changes, tracked in _bIsLandscape.
        /// Resizing within the same orientation leaves the layout as it is, and any error is
        /// ignored.
        /// </summary>
        private void SetUI()
        {
            // handle orientation change
            try
            {

                // A page that is wider than tall, or square, counts as landscape.
                if (this.Width < this.Height)   // portrait mode
                {
                    if (_bIsLandscape)  // switch to portrait mode
                    {
                        _bIsLandscape = false;

                        // Narrower than _iMinWidthForOneRowSelectionGrid, the pickers move to the
                        // second row; otherwise they stay in row 0 beside each other.
                        if (this.Width < _iMinWidthForOneRowSelectionGrid)
                        {
                            Grid.SetRow(dprMonth, 1);
                            Grid.SetColumn(dprMonth, 0);

                            Grid.SetRow(dprYear, 1);
                            // With _iComboBoxSelectedIndex 1 or 3 the year picker sits in column
                            // 1, next to the month picker; for other values it takes column 0.
                            if (_iComboBoxSelectedIndex == 1 || _iComboBoxSelectedIndex == 3)
                            { Grid.SetColumn(dprYear, 1); }
                            else
                            { Grid.SetColumn(dprYear, 0); }
                        }
                        else
                        {
                            Grid.SetRow(dprMonth, 0);
                            Grid.SetColumn(dprMonth, 1);

                            Grid.SetRow(dprYear, 0);
                            Grid.SetColumn(dprYear, 2);
                        }
                    }
                }
                else  // landscape mode
                {
                    // In landscape the pickers always share the first row, month in column 1 and
                    // year in column 2.
                    if (!_bIsLandscape)  // switch to landscape mode
                    {
                        _bIsLandscape = true;

                        Grid.SetRow(dprMonth, 0);
                        Grid.SetColumn(dprMonth, 1);

                        Grid.SetRow(dprYear, 0);
                        Grid.SetColumn(dprYear, 2);
                    }
                }
            }
            catch { }
        }

        #endregion
        #endregion
    }
}
