using MetroLog;
using MetroLog.Targets;
using NCalc;
using VELROREN.Controls;
using VELROREN.Controls.Shapes;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Tables;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;



namespace Shared
{
    public partial class MeterRelationChartPage : ContentPage
    {
      



        private void ChartAnimation(AnimationTypes animationTypes)
        {
            ChartType chartType = ChartType.Bar;

            if (cboStatistic.SelectedItem != null)
            {
                // A "Column" statistic maps to a bar chart; any other value, or no selection,
                // falls through to a line chart (bar when nothing is selected).
                chartType = ((Consumptions)cboStatistic.SelectedItem).StatisticType == "Column" ? ChartType.Bar : ChartType.Line;
            }
            this.LineChart.Animation = new Animation() { AnimationDuration = 500, ChartType = chartType };
            switch (animationTypes)
            {
                case AnimationTypes.Simple:
                    // Only Series[0] is animated; the chart is declared with exactly one series.
                    this.LineChart.Series[0].SeriesAnimation = new Animation { AnimationType = AnimationTypes.Simple, AnimationDuration = 500, ChartType = chartType };


                    break;
                case AnimationTypes.Reposition:
                    this.LineChart.Series[0].SeriesAnimation = new Animation { AnimationType = AnimationTypes.Reposition, Easing = Xamarin.Forms.Easing.SpringOut, AnimationDuration = 500, ChartType = chartType };

                    break;

                case AnimationTypes.Drag:
                    var drag = new Animation()
                    {
                        AnimationDuration = 1000,
                        Easing = Easing.Linear,
                        AnimationType = AnimationTypes.Drag,
                        ChartType = chartType
                    };

                    // The three drag watchers share one offset and are spaced 0, 300 and 600 ms
                    // apart inside the 1000 ms drag; iOS uses -50 and other platforms 2.
                    drag.Watchers.Add(new AnimationInformation()
                    {
                        Duration = 0,
                        X = Device.RuntimePlatform == Device.iOS ? -50 : 2,
                        Y = 0
                    });

                    drag.Watchers.Add(new AnimationInformation()
                    {
                        Duration = 300,
                        X = Device.RuntimePlatform == Device.iOS ? -50 : 2,
                        Y = 0
                    });

                    drag.Watchers.Add(new AnimationInformation()
                    {
                        Duration = 600,
                        X = Device.RuntimePlatform == Device.iOS ? -50 : 2,
                        Y = 0
                    });


                    this.LineChart.Series[0].SeriesAnimation = drag;
                    break;
            }
        }

        private void cboStatistic_SelectionChanged(object sender, EventArgs e)
        {
            if (cboStatistic.SelectedItem != null)
            {
                // The bar view hides the month and year pickers because bars show no start month
                // or year; the line view shows them again.
                if (((Consumptions)cboStatistic.SelectedItem).StatisticType == "Column")
                {
                    LineChart.Series[0].Type = ChartType.Bar;
                    dprMonth.IsVisible = false;
                    dprYear.IsVisible = false;
                }
                else
                {
                    LineChart.Series[0].Type = ChartType.Line;
                    dprMonth.IsVisible = true;
                    dprYear.IsVisible = true;
                }

                // Replays the drag animation so the switch between bar and line is animated with
                // the new chart type.
                ChartAnimation(AnimationTypes.Drag);
            }
        }

        private void dprMonth_SelectionChanged(object sender, EventArgs e)
        {
            if (dprMonth.SelectedItem != null)
            {
                // Logging failures are swallowed so that a bad cast in the diagnostic output never
                // stops the chart from being rebuilt.
                try
                {
                    if (App.ShowAppLogging)
                    {
                        var logger = LogManagerFactory.DefaultLogManager.GetLogger<MeterRelationChartPage>();
                        logger.Info("Selection of month to start of x-axis");
                        logger.Info($"dprMonth.DisplayMemberName: {dprMonth.DisplayMemberName}");
                        logger.Info($"dprMonth.ValueMemberName: {dprMonth.ValueMemberName}");
                        logger.Info($"dprMonth.SelectedValue: {dprMonth.SelectedValue}");
                        logger.Info($"dprMonth.SelectedItemTitle: {((DatabaseModels.Unit)(dprMonth.SelectedItem)).UnitShortName}");
                        logger.Info($"dprMonth.SelectedItemUniqueId: {((DatabaseModels.Unit)(dprMonth.SelectedItem)).UniqueId}");
                        logger.Info($"dprMonth.DisplayMemberName: {dprMonth.DisplayMemberName}");

                    }
                }
                catch (Exception ex)
                {

                }


                // Create new ConsumptionsList and insert from current month to december
                List<Consumptions> consumptions = new List<Consumptions>();
                Consumptions consumption = new Consumptions();
                // Reads the selected month and year ids; dprYear.SelectedItem is cast without a
                // null check, so a month chosen before any year throws here.
                int iMonth = ((DatabaseModels.Unit)dprMonth.SelectedItem).UniqueId;

                // Now get Year which ist selected
                int iYear = ((DatabaseModels.Unit)dprYear.SelectedItem).UniqueId;

                foreach (var item in dprMonth.Items)
                {
                    consumption = new Consumptions();
                    consumption.Month = ((DatabaseModels.Unit)item).UnitShortName;
                    consumption.UniqueId = ((DatabaseModels.Unit)item).UniqueId;
                    consumption.Value = 0;

                    // Months before the start month belong to the following year's prediction; the
                    // branch below resets this to the selected year for the start month onward.
                    consumption.YearToPredict = iYear + 1;
                    consumption.PredictedValue = 0;

                    // Check wether ist is the starting month
                    if (iMonth <= ((DatabaseModels.Unit)item).UniqueId)
                    {
                        // Slots at or after the start month get the key year*100+month, e.g. 2023
                        // and 4 give 202304; earlier months keep their plain month id and so never
                        // match a year*100+month lookup below.
                        consumption.UniqueId = (long)(iYear * 100 + ((DatabaseModels.Unit)item).UniqueId);
                        consumption.Month = ((DatabaseModels.Unit)item).UnitShortName;
                        consumption.PredictedValue = 0;
                        consumption.Value = 0;

                        consumption.YearToPredict = iYear;
                       
                    }

                    // Then insert into the ConsumptionList
                    consumptions.Add(consumption);
                }
                consumption = new Consumptions();

                // Now fill the list with the values from the selected year
                consumption = consumptions.FirstOrDefault(x => x.UniqueId == (long)(iYear * 100 + iMonth));
                if (consumption != null)
                {
                    foreach (var item in _meterRelation.ksConsumption)
                    {
                        // Each stored consumption is matched by year*100+month, so only entries of
                        // the selected year from the start month onward land in a slot; all others
                        // are skipped.
                        consumption = consumptions.FirstOrDefault(x => x.UniqueId == item.Year * 100 + item.Month);
                        if (consumption != null)
                        {
                            // After this the slot's UniqueId is the stored item's id, no longer
                            // year*100+month, so later lookups by that key will not find it again.
                            consumption.UniqueId = item.UniqueId;
                            consumption.Month = item.Month.ToString();
                            consumption.Value = item.Value;
                            consumption.PredictedValue = null;
                            // A non-zero Prediction moves the stored value from Value into
                            // PredictedValue, so the chart shows it as predicted rather than
                            // actual.
                            if (item.Prediction != 0)
                            {                                
                                consumption.Value = 0;
                                consumption.YearToPredict = item.Year;
                                consumption.Month = ((DatabaseModels.Unit)item).UnitShortName;

                                consumption.PredictedValue = item.Value;
                                
                            }
                        }
                    }
                }
                // Then insert into the ConsumptionList
                consumptions.Add(consumption);


                this.LineChart.Series[0].ItemsSource = consumptions;
            }
        }

        private void dprYear_SelectionChanged(object sender, EventArgs e)
        {

            if (dprYear.SelectedItem != null)
            {

                Consumptions consumptions = new Consumptions();
                List<Consumptions> consumptionsList = new List<Consumptions>();
                // Starts at 1 and grows once per month from the start month on; the loop stops
                // once it exceeds the number of months, e.g. 12 months and start month 1 give a
                // stop after the 12th month.
                int iMonthCounter = 1;
                int iFirstMonth = 0;

                // Now get Month which ist selected
                int iMonth = ((DatabaseModels.Unit)dprMonth.SelectedItem).UniqueId;

                // Now get Year which ist selected
                int iYear = ((DatabaseModels.Unit)dprYear.SelectedItem).UniqueId;

                // Fill the ListView with ConsumptionData from first month
                foreach (var item in dprMonth.Items)
                {
                    consumptions = new Consumptions();
                    consumptions.Month = ((DatabaseModels.Unit)item).UnitShortName;

                    // Check wether ist is the starting month
                    if (iMonth <= ((DatabaseModels.Unit)item).UniqueId)
                    {
                        consumptions.UniqueId = iYear * 100 + (((DatabaseModels.Unit)item).UniqueId);
                        consumptions.Month = ((DatabaseModels.Unit)item).UnitShortName;                  

                        // Remembers only the first month that is at or after the selected month;
                        // it is used below to build the start key year*100+iFirstMonth.
                        if (iFirstMonth == 0)
                        {
                            // First monjth and year found
                            iFirstMonth = ((DatabaseModels.Unit)item).UniqueId;
                        }
                    }

                    // Then insert into the ConsumptionList
                    consumptions.YearToPredict = iYear;
                    consumptions.Value = 0;
                    consumptions.PredictedValue = 0;
                    consumptionsList.Add(consumptions);

                    // Have a look if its predicted
                    if (iFirstMonth != 0)
                    {
                        // Count how many months the user has selected
                        iMonthCounter = iMonthCounter + 1;

                        // Skip the loop if there are no more months needed
                        if (iMonthCounter > dprMonth.Items.Count) break;
                    }
                }



                // Now fill the list with the values from the selected year
                consumptions = new Consumptions();
                // When no month reached the start condition, iFirstMonth stays 0 and the key
                // year*100 matches no slot, so no stored data is merged.
                consumptions = consumptionsList.FirstOrDefault(x => x.UniqueId == (long)(iYear * 100 + iFirstMonth));
                if (consumptions != null)
                {
                    foreach (var item in _meterRelation.ksConsumption)
                    {
                        consumptions = consumptionsList.FirstOrDefault(x => x.UniqueId == item.Year * 100 + item.Month);
                        if (consumptions != null)
                        {
                            consumptions.UniqueId = item.UniqueId;
                            consumptions.Month = item.Month.ToString();
                            // Actual values are zeroed here; in this view only entries with a
                            // non-zero Prediction get a value, and they get it as PredictedValue.
                            consumptions.Value = 0;
                            consumptions.PredictedValue = 0;
                            if (item.Prediction != 0)
                            {
                                // After the build loop iMonthCounter is at least months+1 when it
                                // ran to the break, so this holds only when the loop ended without
                                // breaking.
                                if (dprMonth.Items.Count >= iMonthCounter)
                                {
                                    consumptions.Value = 0;
                                    consumptions.YearToPredict = item.Year;
                                                                      
                                    consumptions.PredictedValue = item.Value;
                                    consumptions.Month = ((DatabaseModels.Unit)item).UnitShortName;
                                }
                            }
                        }
                    }
                }
                LineChart.Series[0].ItemsSource = consumptionsList;
            }
        }

        private async void abbCreatePDF_Click(object sender, EventArgs e)
        {
            // Async void is needed because this is a toolbar event handler; exceptions from the
            // export are not caught here.
            await SaveExcelChart(dprMonth, dprYear);
        }

        private void lstMeterReadings_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MeterReadingAPI meterReadings;
            MeterReadingToday meterReadingToday;

            try
            {
                // Show MeterReading of last month
                if (e.SelectedItem is MeterReadingAPI)
                {
                    var lstMeterReadings = (ListView)sender;
                    meterReadings = (MeterReadingAPI)e.SelectedItem;
                    Consumptions consumption = new Consumptions();
                
                    // The list's BindingContext is taken as the Consumptions row; the comparisons
                    // below need both that row's Value and the reading's averages to be present.
                    consumption = ((Consumptions)lstMeterReadings.BindingContext);

                    if (consumption.Value.HasValue && meterReadings.AverageDifferenceLastMonth.HasValue)
                    {
                        // The difference is current consumption minus the average of last month,
                        // e.g. 320 - 300 gives "20 kWh".
                        lblChangeToLastMonth.Text = consumption.Value.Value - meterReadings.AverageDifferenceLastMonth.Value + " kWh";
                        grdLastMonth.IsVisible = true;
                    }

                    if (consumption.Value.HasValue && meterReadings.AverageDifferenceSameMonthLastYear.HasValue)
                    {
                        lblChangeToLastYearsMonth.Text = consumption.Value.Value - meterReadings.AverageDifferenceSameMonthLastYear.Value + " kWh";
                        grdLastYear.IsVisible = true;
                    }


                }
                else
                {
                    // Select todays MeterReading or MeterReadingLast
                    meterReadingToday = (MeterReadingToday)e.SelectedItem;

                    if (meterReadingToday != null)
                    {
                        // Fill list with available Memberreading of chosen Year
                        List<ConsumptionData> ksConsumptionDataList = new List<ConsumptionData>();
                        foreach (ConsumptionData item in _OwnmeterRelationsList.ksConsumptionDataList)
                        {
                            var test = _meterReadingsCountry.FirstOrDefault(x => x.UniqueIdConsumptionMeter == item.UniqueIdConsumptionMeter);
                            if (test != null)
                            {
                                item.AmountLastMonthMeterReading = test.ReadingValue;
                            }

                            // A missing consumption is set to 0 so that the list binding always
                            // has a number to format.
                            if (item.Consumption == null)
                                item.Consumption = 0;

                            if (dprYear.SelectedItem != null)
                            {
                                // Years are compared by their text, so a reading year must match
                                // the picker's short name exactly.
                                if (((DatabaseModels.Unit)dprYear.SelectedItem).UnitShortName == meterReadingToday.ReadingYear)
                                {
                                    // Check wether its a meterreading of installation or comsuption
                                    if (item.ksDisplayConsumptionItemList.Where(x => x.DisplayType == DisplayType.Normal || x.DisplayType == DisplayType.Star).Count() > 0)
                                    {
                                        ksConsumptionDataList.Add(item);
                                    }
                                }
                            }
                            else
                            {
                                string[] years;
                                if (_meterRelation.iAppUsage == (int)APPUsage.Power)
                                {
                                    // The service returns years as one ';'-separated string; each
                                    // part must be an integer or Convert.ToInt32 throws and the
                                    // handler logs and stops.
                                    years = _App.DatabaseService.GetNearestPowerYear(DateTime.Now.Year).Split(';');
                                }
                                else
                                {
                                    years = _App.DatabaseService.GetNearestYear(DateTime.Now.Year).Split(';');

                                }
                                _AvailabeYears = new List<DatabaseModels.Unit>();
                                foreach (string itemYear in years)
                                {
                                    DatabaseModels.Unit year = new DatabaseModels.Unit();
                                    year.UnitShortName = itemYear;
                                    year.UniqueId = Convert.ToInt32(itemYear);
                                    _AvailabeYears.Add(year);
                                    // Clearing ItemsSource before assigning the new list forces
                                    // the picker to take up the replaced collection.
                                    dprYear.ItemsSource = null;

                                }

                                dprYear.ItemsSource = _AvailabeYears;
                            }
                            if (item.ksDisplayConsumptionItemList.Where(x => x.DisplayType == DisplayType.Normal || x.DisplayType == DisplayType.Star).Count() > 0)
                            {
                                if (meterReadingToday.MeterUniqueID == item.UniqueIdConsumptionMeter)
                                {
                                    // Without the power factor only the Star/Normal value is set;
                                    // with it the first TArifOne/TArifTwo item gets the power
                                    // factor as well. Both paths then overwrite the Star/Normal
                                    // value with the annual reading.
                                    if (mySettings.showPowerFactor == false)
                                    {
                                        // FirstOrDefault is dereferenced directly; the enclosing
                                        // check ensures a Star or Normal item exists, but the
                                        // TArifOne/TArifTwo item is not checked.
                                        item.ksDisplayConsumptionItemList.Where(x => x.DisplayType == DisplayType.Star || x.DisplayType == DisplayType.Normal).FirstOrDefault().DisplayValue = meterReadingToday.ReadingValue;
                                        if (meterReadingToday.LastMeterReading == null) meterReadingToday.LastMeterReading = new MeterReadingAPI();
                                        var item1 = item.ksDisplayConsumptionItemList.Where(x => x.DisplayType == DisplayType.Star || x.DisplayType == DisplayType.Normal).FirstOrDefault();
                                        var item2 = meterReadingToday.ReadingAnnual;
                                        item1.DisplayValue = item2;
                                    }
                                    else
                                    {
                                        item.ksDisplayConsumptionItemList.Where(x => x.DisplayType == DisplayType.Star || x.DisplayType == DisplayType.Normal).FirstOrDefault().DisplayValue = meterReadingToday.ReadingValue;
                                        item.ksDisplayConsumptionItemList.Where(x => x.DisplayType == DisplayType.TArifOne || x.DisplayType == DisplayType.TArifTwo).FirstOrDefault().DisplayValue = meterReadingToday.ReadingPowerFactor;
                                        if (meterReadingToday.LastMeterReading == null) meterReadingToday.LastMeterReading = new MeterReadingAPI();
                                        var item1 = item.ksDisplayConsumptionItemList.Where(x => x.DisplayType == DisplayType.Star || x.DisplayType == DisplayType.Normal).FirstOrDefault();
                                        var item2 = meterReadingToday.ReadingAnnual;
                                        item1.DisplayValue = item2;
                                    }
                                }
                            }
                        }

                        lstMeterReadings.ItemsSource = _OwnmeterRelationsList.ksConsumptionDataList;
                        // The selected reading becomes the list's BindingContext, which the
                        // MeterReadingAPI branch above reads back when a row is picked.
                        lstMeterReadings.BindingContext = e.SelectedItem;
                    }
                    else
                    {
                        // No valie MeterReading
                        Exception exc = new Exception();
                        exc.HelpLink = "MeterRelationChartPage";
                        throw exc;
                    };
                }


            }

            catch (Exception ex)
            {
                // All failures in this handler end here and are logged only when app logging is
                // on; nothing is shown to the user.
                var logger = LogManagerFactory.DefaultLogManager.GetLogger<MeterRelationChartPage>();
                if (App.ShowAppLogging) logger.Warn(ex.Message);
            }

        }
       
    }
}
