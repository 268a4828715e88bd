/*
 * Prepares and sizes the data for the chart page. Grid_SizeChanged fits the line chart into the
 * space left under the selection controls, scaled by a display density that it reads once and
 * keeps in _fDisplayDensity. CalculateData trims DefaultViewModel and a compare meter to the days
 * both cover, then turns each primary consumption into its ratio to the compare value at the same
 * reading time. AddData and AddDataPerDay fold a second meter into a primary one, summing values
 * where the two overlap and adding the other meter's readings that fall outside it. The three data
 * methods take the first and last items as a series' bounds, so each series must already be sorted
 * by ReadingTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using Shared.ViewModels;
using Xamarin.Essentials;
using System.Collections.ObjectModel;

namespace Shared
{
    /// <summary>
    /// Shows a page with a chart of the given meter.
    /// </summary>
    public partial class MeterRelationChartPage : ContentPage
    {
        #region Private Functions
        
        /// <summary>
        /// Runs on each resize of the grid. Example: a phone page 800 high, grdSelection at Y 100,
        /// a statistic picker 40 high, no date picker in row 1 and density 2 give a height request
        /// of (800 - 100 - 40 - 32) * 2 = 1256.
        /// </summary>
        private void Grid_SizeChanged(object sender, System.EventArgs e)
        {
            // Any exception is swallowed, so a failed lookup or layout read just skips this
            // resize.
            try
            {
                double dMargin = 32;

                // A density of 0 means it has not been read yet, so the lookup happens only on the
                // first call. The tablet check sits inside this block, so it is also made only
                // once.
                if (_fDisplayDensity == 0)
                {
                    Android.Content.Res.Resources resources = ((Android.Content.Context)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity).Resources;
                    _fDisplayDensity = resources.DisplayMetrics.Density;

                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        _bIsTablet = true;
                    }
                }

                if (_bIsTablet)
                {
                    // Tablets get 16 more, so the margin is 48 in all.
                    dMargin = dMargin + 16;
                }

                // BatchBegin and BatchCommit bracket both size requests so that they are applied
                // together.
                LineChart.BatchBegin();

                // Only a date picker placed in grid row 1 takes height from the chart. The year
                // picker is checked first, so when both pickers qualify, only its height is
                // subtracted.
                if (dprYear.IsVisible && Grid.GetRow(dprYear) == 1)
                {
                    LineChart.HeightRequest = (PageLayout.Height - grdSelection.Y - cboStatistic.Height - dprYear.Height - dMargin) * _fDisplayDensity;
                }
                else if (dprMonth.IsVisible && Grid.GetRow(dprMonth) == 1)
                {
                    LineChart.HeightRequest = (PageLayout.Height - grdSelection.Y - cboStatistic.Height - dprMonth.Height - dMargin) * _fDisplayDensity;
                }
                else
                {
                    LineChart.HeightRequest = (PageLayout.Height - grdSelection.Y - cboStatistic.Height - dMargin) * _fDisplayDensity;
                }

                // The width stays 5 units short of the page, with the same density scaling.
                LineChart.WidthRequest = (PageLayout.Width - 5) * _fDisplayDensity;

                LineChart.BatchCommit();
            }
            catch
            {
                // Ignored
            }
        }

        /// <summary>
        /// Turns the primary series into a ratio series against compareViewModel, in place. Both
        /// series first lose the items outside their shared date span, then each primary
        /// consumption becomes primary divided by compare at the same ReadingTime. Example: primary
        /// 10 and compare 4 at the same time give 2.5.
        /// </summary>
        private void CalculateData(MeterViewModel compareViewModel)
        {
            ReadingItemViewModel[] aReadingItems;
            // With an empty primary the span stays at 9999 to 1900, so every compare item is
            // removed and nothing is paired.
            DateTime startDate = new DateTime(9999, 12, 31);
            DateTime endDate = new DateTime(1900, 01, 01);
            if (DefaultViewModel.StatisticValues.Count > 0)
            {
                startDate = DefaultViewModel.StatisticValues.First().ReadingTime;
                endDate = DefaultViewModel.StatisticValues.Last().ReadingTime;
            }

            if (compareViewModel.StatisticValues.Count > 0)
            {
                // The shared span takes the later of the two first times and the earlier of the
                // two last times.
                if (startDate < compareViewModel.StatisticValues.First().ReadingTime)
                {
                    startDate = compareViewModel.StatisticValues.First().ReadingTime;
                }

                if (endDate > compareViewModel.StatisticValues.Last().ReadingTime)
                {
                    endDate = compareViewModel.StatisticValues.Last().ReadingTime;
                }
            }

            // Removal compares calendar dates, so items on the boundary days are kept.
            aReadingItems = DefaultViewModel.StatisticValues.Where(x => x.ReadingTime.Date < startDate.Date || x.ReadingTime.Date > endDate).OrderBy(x => x.ReadingTime).ToArray();
            // The items to drop are gathered into an array first, so the collection is not changed
            // while the filter is still reading it.
            foreach (ReadingItemViewModel item in aReadingItems)
            {
                DefaultViewModel.StatisticValues.Remove(item);
            }

            aReadingItems = compareViewModel.StatisticValues.Where(x => x.ReadingTime.Date < startDate.Date || x.ReadingTime.Date > endDate).OrderBy(x => x.ReadingTime).ToArray();
            foreach (ReadingItemViewModel item in aReadingItems)
            {
                compareViewModel.StatisticValues.Remove(item);
            }

            // index walks the compare series once while the primary is walked in order, so both
            // series must be ascending. Pairing needs exactly equal ReadingTime values, not just
            // the same day.
            int index = 0;
            try
            {
                foreach (ReadingItemViewModel item in DefaultViewModel.StatisticValues)
                {
                    // Skips compare items with no primary partner.
                    while (index < compareViewModel.StatisticValues.Count && item.ReadingTime > compareViewModel.StatisticValues[index].ReadingTime)
                    {
                        index++;
                    }

                    // A primary item earlier than the current compare item, or after the last one,
                    // has no partner, so it is charted as 0.
                    if (index == compareViewModel.StatisticValues.Count || item.ReadingTime < compareViewModel.StatisticValues[index].ReadingTime)
                    {
                        item.Consumption = 0;
                        continue;
                    }

                    // A zero on either side gives 0, and no division takes place.
                    if (item.Consumption != 0 && compareViewModel.StatisticValues[index].Consumption != 0)
                    {
                        item.Consumption = item.Consumption / compareViewModel.StatisticValues[index].Consumption;
                    }
                    else
                    {
                        item.Consumption = 0;
                    }

                    // The matched compare item is passed over, so it is never paired twice.
                    index++;
                }
            }
            catch
            {
                // Ignored
            }
        }

        /// <summary>
        /// Merges additionalViewModel into the primary's StatisticValues by exact ReadingTime.
        /// Equal times have their consumptions summed, additional items between primary times are
        /// inserted as copies, and additional items outside the primary's first-to-last span are
        /// added without GetCopy. Example: primary 10:00=5 and 12:00=7 with additional 10:00=2,
        /// 11:00=3 and 12:00=1 give 10:00=7, 11:00=3 and 12:00=8.
        /// </summary>
        private void AddData(MeterViewModel primaryViewModel, MeterViewModel additionalViewModel)
        {
            // With an empty primary the span runs from 9999 to 1900, so every additional item
            // falls in the outside group and nothing is summed.
            DateTime startDate = new DateTime(9999, 12, 31);
            DateTime endDate = new DateTime(1900, 01, 01);

            DateTime startDateAdditional = new DateTime(9999, 12, 31);
            DateTime endDateAdditional = new DateTime(1900, 01, 01);

            if (primaryViewModel.StatisticValues.Count > 0)
            {
                startDate = primaryViewModel.StatisticValues.First().ReadingTime;
                endDate = primaryViewModel.StatisticValues.Last().ReadingTime;
            }

            if (additionalViewModel.StatisticValues.Count > 0)
            {
                startDateAdditional = additionalViewModel.StatisticValues.First().ReadingTime;
                endDateAdditional = additionalViewModel.StatisticValues.Last().ReadingTime;
            }

            // Unlike CalculateData, these bounds compare full times, not calendar dates.
            ReadingItemViewModel[] aReadingItems = additionalViewModel.StatisticValues.Where(x => x.ReadingTime < startDate || x.ReadingTime > endDate).OrderBy(x => x.ReadingTime).ToArray();
            foreach (ReadingItemViewModel item in aReadingItems)
            {
                primaryViewModel.StatisticValues.Add(item);
            }

            // The overlapping part, sorted so that it can be walked alongside the primary.
            aReadingItems = additionalViewModel.StatisticValues.Where(x => x.ReadingTime >= startDate && x.ReadingTime <= endDate).OrderBy(x => x.ReadingTime).ToArray();
            List<ReadingItemViewModel> readingItemList = new List<ReadingItemViewModel>();
            int index = 0;
            // Both the sums and the adding of the collected copies sit inside this try. An
            // exception midway therefore drops the remaining sums and every copy, while the sort
            // below still runs.
            try
            {
                // Walks the primary's own items only, not the additional items appended above.
                foreach (ReadingItemViewModel item in primaryViewModel.StatisticValues.Where(x => x.ReadingTime >= startDate && x.ReadingTime <= endDate).OrderBy(x => x.ReadingTime))
                {
                    // Additional items earlier than the current primary item have no partner.
                    // Their GetCopy results are collected and added only after the walk. In the
                    // example, 11:00 is collected here while the walk is at 12:00.
                    while (index < aReadingItems.Length && item.ReadingTime > aReadingItems[index].ReadingTime)
                    {
                        readingItemList.Add(aReadingItems[index].GetCopy());
                        index++;
                    }

                    // A primary item earlier than the current additional item, or after the last
                    // one, has no partner and keeps its value.
                    if (index == aReadingItems.Length || item.ReadingTime < aReadingItems[index].ReadingTime)
                    {
                        continue;
                    }

                    // The sum is written into the primary item, and the additional item itself is
                    // not added.
                    item.Consumption = item.Consumption + aReadingItems[index].Consumption;
                    index++;
                }

                index = 0;
                while (index < readingItemList.Count)
                {
                    primaryViewModel.StatisticValues.Add(readingItemList[index]);
                    index++;
                }
            }
            catch
            {
                // Ignored
            }

            // The list is re-sorted and replaced, so the appended and inserted items stand in
            // time order.
            primaryViewModel.StatisticValues = new ObservableCollection<ReadingItemViewModel>(primaryViewModel.StatisticValues.OrderBy(x => x.ReadingTime).ToList());
        }

        /// <summary>
        /// Same merge for the two per-day series. Each series holds one item per calendar day, at
        /// differing times of day, so the bounds compare calendar dates and the overlapping items
        /// are paired by position in time order.
        /// </summary>
        private void AddDataPerDay(MeterViewModel primaryViewModel, MeterViewModel additionalViewModel)
        {
            // The additional bounds only narrow the walk below. An empty series again yields the
            // 9999-to-1900 span, which matches no day.
            DateTime startDate = new DateTime(9999, 12, 31);
            DateTime endDate = new DateTime(1900, 01, 01);

            DateTime startDateAdditional = new DateTime(9999, 12, 31);
            DateTime endDateAdditional = new DateTime(1900, 01, 01);

            if (primaryViewModel.StatisticPerDayValues.Count > 0)
            {
                startDate = primaryViewModel.StatisticPerDayValues.First().ReadingTime;
                endDate = primaryViewModel.StatisticPerDayValues.Last().ReadingTime;
            }

            if (additionalViewModel.StatisticPerDayValues.Count > 0)
            {
                startDateAdditional = additionalViewModel.StatisticPerDayValues.First().ReadingTime;
                endDateAdditional = additionalViewModel.StatisticPerDayValues.Last().ReadingTime;
            }

            // day
            ReadingItemViewModel[] aReadingItems = additionalViewModel.StatisticPerDayValues.Where(x => x.ReadingTime.Date < startDate.Date || x.ReadingTime.Date > endDate.Date).OrderBy(x => x.ReadingTime).ToArray();
            // Example: primary days 1 to 5 and additional days 3 to 7 append days 6 and 7 here.
            // Additional days 3, 4 and 5 are then added to primary days 3, 4 and 5, in that order.
            foreach (ReadingItemViewModel item in aReadingItems)
            {
                primaryViewModel.StatisticPerDayValues.Add(item);
            }

            // Both this array and the walk below cover the days the two series share, so with one
            // item per day on each side they line up one to one.
            aReadingItems = additionalViewModel.StatisticPerDayValues.Where(x => x.ReadingTime.Date >= startDate.Date && x.ReadingTime.Date <= endDate.Date).OrderBy(x => x.ReadingTime).ToArray();
            int index = 0;
            try
            {
                // The n-th primary item in the overlap gets the n-th additional item's value
                // added. The additional items appended above are not walked. An index past the
                // end stops the loop through the catch.
                foreach (ReadingItemViewModel item in primaryViewModel.StatisticPerDayValues.Where(x => x.ReadingTime.Date >= startDateAdditional.Date && x.ReadingTime.Date <= endDateAdditional.Date && x.ReadingTime.Date >= startDate.Date && x.ReadingTime.Date <= endDate.Date).OrderBy(x => x.ReadingTime))
                {
                    item.Consumption = item.Consumption + aReadingItems[index].Consumption;
                    index++;
                }
            }
            catch
            {
                // Ignored
            }

            // Re-sorted, so the appended days stand in time order.
            primaryViewModel.StatisticPerDayValues = new ObservableCollection<ReadingItemViewModel>(primaryViewModel.StatisticPerDayValues.OrderBy(x => x.ReadingTime).ToList());

            // day 2
            startDate = new DateTime(9999, 12, 31);
            // All four bounds are reset, so the second series is measured on its own and not
            // against the first series' span.
            endDate = new DateTime(1900, 1, 1);

            startDateAdditional = new DateTime(9999, 12, 31);
            endDateAdditional = new DateTime(1900, 1, 1);

            // The second series repeats the steps of the first: append the additional days outside
            // the primary span, add the shared days by position, then re-sort.
            if (primaryViewModel.StatisticPerDay2Values.Count > 0)
            {
                startDate = primaryViewModel.StatisticPerDay2Values.First().ReadingTime;
                endDate = primaryViewModel.StatisticPerDay2Values.Last().ReadingTime;
            }

            if (additionalViewModel.StatisticPerDay2Values.Count > 0)
            {
                startDateAdditional = additionalViewModel.StatisticPerDay2Values.First().ReadingTime;
                endDateAdditional = additionalViewModel.StatisticPerDay2Values.Last().ReadingTime;
            }

            aReadingItems = additionalViewModel.StatisticPerDay2Values.Where(x => x.ReadingTime.Date < startDate.Date || x.ReadingTime.Date > endDate.Date).OrderBy(x => x.ReadingTime).ToArray();
            foreach (ReadingItemViewModel item in aReadingItems)
            {
                primaryViewModel.StatisticPerDay2Values.Add(item);
            }

            aReadingItems = additionalViewModel.StatisticPerDay2Values.Where(x => x.ReadingTime.Date >= startDate.Date && x.ReadingTime.Date <= endDate.Date).OrderBy(x => x.ReadingTime).ToArray();
            index = 0;
            try
            {
                foreach (ReadingItemViewModel item in primaryViewModel.StatisticPerDay2Values.Where(x => x.ReadingTime.Date >= startDateAdditional.Date && x.ReadingTime.Date <= endDateAdditional.Date && x.ReadingTime.Date >= startDate.Date && x.ReadingTime.Date <= endDate.Date).OrderBy(x => x.ReadingTime))
                {
                    item.Consumption = item.Consumption + aReadingItems[index].Consumption;
                    index++;
                }
            }
            catch
            {
                // Ignored
            }

            primaryViewModel.StatisticPerDay2Values = new ObservableCollection<ReadingItemViewModel>(primaryViewModel.StatisticPerDay2Values.OrderBy(x => x.ReadingTime).ToList());
        }
        
        #endregion
    }
}
