/*
 * Loads one meter from the local SQLite database into bindable collections and, when asked,
 * derives monthly and per-day consumption series from its readings. Every LoadData overload ends
 * in the three-argument version. That version clears the collections and reads the master row, the
 * undeleted versions and the undeleted readings. It then runs up to three passes: readings become
 * month-start anchor points, anchor points become month totals in StatisticValues, and month
 * totals plus in-month readings become daily totals for a target month and for the same month a
 * year earlier. A single direction factor taken from the master row's CountDesc signs every
 * consumption value put into the outputs.
 */
using System.Linq;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using System.Collections.Generic;
using VELROREN;
using VELROREN.Data;

namespace Shared.ViewModels
{
  
     /// <summary>
     /// Only SampleProperty raises PropertyChanged; Item, IsDataLoaded and the collection
     /// properties are plain auto-properties that notify nothing when reassigned.
     /// </summary>
     public class MeterViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Creates every collection once; LoadData clears and refills these same instances instead
        /// of replacing them, so references taken from the properties stay valid across reloads.
        /// </summary>
        public MeterViewModel()
        {
            Item = new MeterItemViewModel();
            Versions = new ObservableCollection<VersionItemViewModel>();
            Readings = new ObservableCollection<ReadingItemViewModel>();
            StatisticValues = new ObservableCollection<ReadingItemViewModel>();
            StatisticPerDayValues = new ObservableCollection<ReadingItemViewModel>();
            StatisticPerDay2Values = new ObservableCollection<ReadingItemViewModel>();

        }


        /// <summary>
        /// Set to null at the start of each load and rebuilt from the master row; stays null when
        /// no master row matches the id.
        /// </summary>
        public MeterItemViewModel Item { get; set; }

        public ObservableCollection<ReadingItemViewModel> Readings { get; set; }

        public ObservableCollection<VersionItemViewModel> Versions { get; set; }

        /// <summary>
        /// Month totals: each entry is stamped at the last second of the month it covers, and its
        /// MeterQuantity is the meter level at that month's end.
        /// </summary>
        public ObservableCollection<ReadingItemViewModel> StatisticValues { get; set; }
        /// <summary>
        /// Daily totals for the month passed to LoadData as dStatisticPerDay.
        /// </summary>
        public ObservableCollection<ReadingItemViewModel> StatisticPerDayValues { get; set; }
        /// <summary>
        /// Daily totals for the same calendar month one year before dStatisticPerDay.
        /// </summary>
        public ObservableCollection<ReadingItemViewModel> StatisticPerDay2Values { get; set; }


        private string _sampleProperty = "Sample Runtime Property Value";
        public string SampleProperty
        {
            get
            {
                return _sampleProperty;
            }
            set
            {
                if (!value.Equals(_sampleProperty))
                {
                    _sampleProperty = value;
                    NotifyPropertyChanged("SampleProperty");
                }
            }
        }

        public string LocalizedSampleProperty
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Set to true after a load finishes without an exception; LoadData never sets it back to
        /// false, so a true from an earlier call survives a later failed one.
        /// </summary>
        public bool IsDataLoaded
        {
            get;
            set;
        }

   

        /// <summary>
        /// Daten für einen Zähler holen
        /// </summary>
        public async Task LoadData(int iMeter_ID)
        {
           // A DateTime with zero ticks marks "no per-day statistics"; the full overload tests
           // Ticks != 0 before building any daily series.
           await LoadData(iMeter_ID, false, new DateTime(0));
        }

    /// <summary>
    /// Daten für einen Zähler holen
    /// </summary>
    public async Task LoadData(int iMeter_ID, bool bWithStatisticValues)
    {
      // Same zero-tick marker, so this call yields monthly statistics when bWithStatisticValues is
      // true but never daily ones.
      await LoadData(iMeter_ID, bWithStatisticValues, new DateTime(0));
    }

    /// <summary>
    /// Daten für einen Zähler holen
    /// </summary>
    public async Task LoadData(int iMeter_ID, bool bWithStatisticValues, DateTime dStatisticPerDay)
        {
            // Daily statistics also need bWithStatisticValues, because they are built from anchor
            // points that only exist when monthly statistics are on. Any exception below goes to
            // the catch, and collections filled before the failure keep their partial contents.
            try
            {
                // Data from an earlier load is discarded first, so loading another meter never
                // mixes rows; Item stays null if the master query finds nothing.
                Item = null;
                Readings.Clear();
                Versions.Clear();
                StatisticValues.Clear();
                StatisticPerDayValues.Clear();
                StatisticPerDay2Values.Clear();
                // Runs before the connection is opened, since the connection uses
                // MainDataSource.DBFile.
                await MainDataSource.PrepareDataAccess();
                // The false argument tells sqlite-net not to store DateTime values as ticks.
                var conn = new SQLiteAsyncConnection(MainDataSource.DBFile, false);
                string sDefaultImagePath = MainDataSource.DefaultImagePath;
                // Multiplier for every Consumption written to the outputs: 1 by default, -1 once
                // the master row's CountDesc is 1. For example, a descending meter going from 900
                // to 850 gives (850 - 900) * -1 = 50.
                int iCountDirectionFactor = 1;


                //Daten holen
                var query = "SELECT Meter_Id AS UniqueId, Title, "
                    + " IfNull(Category, '') AS Subtitle, IfNull(Description, '') AS Description,"
                    + " IfNull(Group_ID, 0) AS Content, IfNull(ImagePath, ?) AS ImagePath, CountDesc"
                    + " FROM MeterMaster_T"
                    + " WHERE Meter_Id = ?";
                // The default image path binds to the first placeholder and fills ImagePath when
                // the column is NULL; the meter id binds to the WHERE placeholder.
                var masterEntries = await conn.QueryAsync<MeterItemViewModel>(query, sDefaultImagePath, iMeter_ID);
                    
                if (masterEntries.Count != 0)
                {
                  foreach (var row in masterEntries)
                  {
                       // A CountDesc of -1 is turned into 1 before the check below, so both values
                       // set the factor to -1, and the stored Item carries 1.
                       if (row.CountDesc == -1)
                         row.CountDesc = 1;
                       if (row.CountDesc == 1)
                          iCountDirectionFactor = -1;
                    // Title is not wrapped in IfNull, so only an empty string gets the localized
                    // fallback; a NULL category was already turned into an empty string by the
                    // query.
                    if (row.Title == "")
                       row.Title = mdlFunctions.Literal("Beispiel-Zähler","InitialExampleMeterTitle");
                    if (row.Subtitle == "")
                       row.Subtitle = mdlFunctions.Literal("Stromzähler","InitialExampleMeterCategory");
                    // Empty values and the listed built-in placeholder names all map to the
                    // current default image path.
                    if (string.IsNullOrEmpty(row.ImagePath)
                          || row.ImagePath == "ms-appdata:///local/Default.png" || row.ImagePath == "assets/Default.png"
                          || row.ImagePath == "ms-appdata:///local/DefaultMeter.png" || row.ImagePath == "assets/DefaultMeter.png")
                        {
                      row.ImagePath = sDefaultImagePath;
                    }
                    else if (row.ImagePath != sDefaultImagePath)
                      {
                        // Any other path keeps only its file name and is rebased onto
                        // AppGlobal.localFolderPath; e.g. a stored .../img/pic.jpg becomes
                        // localFolderPath/pic.jpg.
                        row.ImagePath = Path.Combine(AppGlobal.localFolderPath, Path.GetFileName(row.ImagePath));
                      }
                    // A fresh object is built from each row; if the query returns several rows,
                    // the last one wins.
                    Item = new MeterItemViewModel()
                      {
                        UniqueId = row.UniqueId,
                        ImagePath = row.ImagePath,
                        Title = row.Title,
                        Subtitle = row.Subtitle,
                        Description = row.Description,
                        Content = row.Content,
                        CountDesc = row.CountDesc
                    };
                  }
                }

                //Eintraege der Versionstabelle holen
                query = "SELECT Meter_Id, VersionNr, ifNull (MeterNr, '') AS MeterNr, StartQuantity, InstallTime"
                + " FROM MeterVersion_T"
                + " WHERE Meter_ID = ? AND DELETION_TIME Is Null"
                + " ORDER BY VersionNr";
                // Ordered by VersionNr; the reading pass below searches this list for the version
                // each reading belongs to.
                var versionEntries = await conn.QueryAsync<VersionItemViewModel>(query, iMeter_ID);
                if (versionEntries.Count != 0)
                {
                    foreach (var row in versionEntries)
                    {
                        Versions.Add(new VersionItemViewModel()
                        {
                            VersionNr = row.VersionNr,
                            Meter_Id = row.Meter_Id,
                            MeterNr = row.MeterNr,
                            StartQuantity = row.StartQuantity,
                            InstallTime = row.InstallTime
                        });
                    }
                }

                //Ablesungen holen
                query = "SELECT MeterReading_Id, Meter_Id, VersionNr, MeterQuantity, ReadingTime, ifNull (Consumption, 0) AS Consumption, CREATED_TIME"
                  +" FROM MeterReading_T"
                  +" WHERE Meter_ID = ? AND DELETION_TIME Is Null"
                  +" ORDER BY ReadingTime";
                // Ordered by ReadingTime, which the statistics passes rely on, because each step
                // compares a reading with the one before it.
                var readingEntries = await conn.QueryAsync<ReadingItemViewModel>(query, iMeter_ID);
                // calcEntries collects version starts and month-start anchors for the monthly
                // pass; the other two lists collect points in the target month and in its
                // year-earlier month for the daily passes.
                var calcEntries = new List<ReadingItemViewModel>();
                var calc1DayEntries = new List<ReadingItemViewModel>();
                var calc2DayEntries = new List<ReadingItemViewModel>();
                if (readingEntries.Count != 0)
                {
                  // State carried from one reading to the next: the previous reading's time and
                  // quantity, the current version, and the quantity of the last month-start
                  // anchor.
                  DateTime dOldNegotiateDate = new DateTime(0);
                  DateTime dNegotiateDate = new DateTime(0);
                  int iVersionNr = 0;
                  double dOldMeterQuantity = 0;
                  int iMinutes = 0;
                  int iConsMinutes = 0;
                  double dMeterQuantity = 0;
                  double dConsumption = 0;
                  double dConsPerMinute = 0;

                  foreach (var row in readingEntries)
                  {
                    // Readings gets every row with its consumption signed by the factor; the
                    // statistics below read row.Consumption unsigned and apply the factor only
                    // when filling output collections.
                    Readings.Add(new ReadingItemViewModel()
                    {
                      MeterReading_Id = row.MeterReading_Id,
                      Meter_Id = row.Meter_Id,
                      VersionNr = row.VersionNr,
                      Consumption = row.Consumption * iCountDirectionFactor,
                      MeterQuantity = row.MeterQuantity,
                      ReadingTime = row.ReadingTime,
                      CREATED_TIME = row.CREATED_TIME
                    });
                    
                    if (bWithStatisticValues)
                    {
                      // On the first reading and on each version change, an anchor holding the
                      // version's StartQuantity is added at the first of its install month.
                      // iVersionNr starts at 0, so the first reading takes this path unless its
                      // version is 0.
                      if (row.VersionNr != iVersionNr)
                      {
                        iVersionNr = row.VersionNr;
                        foreach (var rowVersion in versionEntries)
                        {
                          // Computed before the match test, but from the same inputs each time:
                          // the previous reading's quantity minus the last month-start anchor.
                          // That is the previous version's usage in its final month, and it is 0
                          // for the first version.
                          dConsumption = dOldMeterQuantity - dMeterQuantity;
                          if (rowVersion.VersionNr == row.VersionNr)
                          {
                            // Truncated to the month start so this anchor lines up with the
                            // monthly anchors; the exact install time goes into dOldNegotiateDate
                            // to measure the first reading's interval.
                            dNegotiateDate = new DateTime(rowVersion.InstallTime.Year, rowVersion.InstallTime.Month, 1);
                            calcEntries.Add(new ReadingItemViewModel()
                            {
                              MeterReading_Id = row.MeterReading_Id,
                              Meter_Id = row.Meter_Id,
                              VersionNr = row.VersionNr,
                              Consumption = dConsumption ,
                              MeterQuantity = rowVersion.StartQuantity,
                              ReadingTime = dNegotiateDate
                            });
                            dOldNegotiateDate = rowVersion.InstallTime;
                            // When daily statistics are wanted and the install month is the target
                            // month or its year-earlier month, the version start is added to that
                            // daily list with its exact install time.
                            if (dStatisticPerDay.Ticks != 0)
                            {
                              if (dStatisticPerDay.Year == dNegotiateDate.Year && dStatisticPerDay.Month == dNegotiateDate.Month)
                              {
                                calc1DayEntries.Add(new ReadingItemViewModel()
                                {
                                  MeterReading_Id = row.MeterReading_Id,
                                  Meter_Id = row.Meter_Id,
                                  VersionNr = row.VersionNr,
                                  Consumption = dConsumption,
                                  MeterQuantity = rowVersion.StartQuantity,
                                  ReadingTime = rowVersion.InstallTime
                                });
                              }
                              if (dStatisticPerDay.AddYears(-1).Year == dNegotiateDate.Year && dStatisticPerDay.AddYears(-1).Month == dNegotiateDate.Month)
                              {
                                calc2DayEntries.Add(new ReadingItemViewModel()
                                {
                                  MeterReading_Id = row.MeterReading_Id,
                                  Meter_Id = row.Meter_Id,
                                  VersionNr = row.VersionNr,
                                  Consumption = dConsumption,
                                  MeterQuantity = rowVersion.StartQuantity,
                                  ReadingTime = rowVersion.InstallTime
                                });
                              }

                            }
                            // Only the first version with a matching number is used.
                            break;
                          }
                        }
                      }
                      // A new anchor is needed when this reading falls in a different month from
                      // the previous reading or install time, so several readings within one month
                      // add only one first-of-month anchor.
                      if (row.ReadingTime.Month != dOldNegotiateDate.Month || row.ReadingTime.Year != dOldNegotiateDate.Year)
                      {
                        dNegotiateDate = new DateTime(row.ReadingTime.Year, row.ReadingTime.Month, 1);
                        // Usage is assumed even over the interval and extrapolated back to the
                        // month start. E.g. previous reading 20 Jan 00:00; this one 10 Feb 00:00
                        // at 1000 with Consumption 210. Then iMinutes = 30240, iConsMinutes =
                        // 12960, the rate is 210/30240, and the anchor quantity is 1000 - 90 =
                        // 910.
                        iConsMinutes = Convert.ToInt32(row.ReadingTime.Subtract(dNegotiateDate).TotalMinutes); //Anzahl Minuten bis zur Ablesung
                        iMinutes = Convert.ToInt32(row.ReadingTime.Subtract(dOldNegotiateDate).TotalMinutes);  //Verbrauchsminuten
                        // Avoids division by zero when two readings fall in the same minute.
                        if (iMinutes == 0)
                          iMinutes = 1;
                        dConsPerMinute = (row.Consumption) / iMinutes;
                        dMeterQuantity = row.MeterQuantity - (dConsPerMinute * iConsMinutes);

                        // Anchor consumption is 0; the monthly pass derives usage from differences
                        // between anchor quantities.
                        calcEntries.Add(new ReadingItemViewModel()
                        {
                          MeterReading_Id = row.MeterReading_Id,
                          Meter_Id = row.Meter_Id,
                          VersionNr = row.VersionNr,
                          Consumption = 0,
                          MeterQuantity = dMeterQuantity,
                          ReadingTime = dNegotiateDate
                        });
                      }
                      // dNegotiateDate is by now the first of this reading's month, so the reading
                      // joins the daily list of the target month or of its year-earlier month when
                      // either one matches.
                      if (dStatisticPerDay.Ticks != 0)
                      {
                        if (dStatisticPerDay.Year == dNegotiateDate.Year && dStatisticPerDay.Month == dNegotiateDate.Month)
                        {
                          calc1DayEntries.Add(new ReadingItemViewModel()
                          {
                            MeterReading_Id = row.MeterReading_Id,
                            Meter_Id = row.Meter_Id,
                            VersionNr = row.VersionNr,
                            Consumption = 0,
                            MeterQuantity = row.MeterQuantity,
                            ReadingTime = row.ReadingTime
                          });
                        }
                        if (dStatisticPerDay.AddYears(-1).Year == dNegotiateDate.Year && dStatisticPerDay.AddYears(-1).Month == dNegotiateDate.Month)
                        {
                          calc2DayEntries.Add(new ReadingItemViewModel()
                          {
                            MeterReading_Id = row.MeterReading_Id,
                            Meter_Id = row.Meter_Id,
                            VersionNr = row.VersionNr,
                            Consumption = 0,
                            MeterQuantity = row.MeterQuantity,
                            ReadingTime = row.ReadingTime
                          });
                        }

                      }

                      // Remembered for the next reading's interval and month test, and for the
                      // version-change carry-over in dConsumption.
                      dOldNegotiateDate = row.ReadingTime;
                      dOldMeterQuantity = row.MeterQuantity;
                    }
                  }
                }

                //calculate Statistic values for each MonthYear
                //jeder Monat, bzw Zählerversion wird einzeln berechnet, da in einem Monat mehrere Verbrauchsmessungen möglich sind
                if (bWithStatisticValues && calcEntries.Count != 0)
                  {
                    // Second pass over the anchors in order. Within a version, the difference
                    // between consecutive anchor quantities gives a month's consumption, and
                    // months with no anchor are filled by spreading usage evenly.
                    var dDateTime = calcEntries[0].ReadingTime;
                    int iOldVersionNr = 0;
                    int iMonthSpan = 0;
                    int iMinuteSpan = 0;

                    double dMTempStartValue = 0;
                    double dOldConsumption = 0;
                    double dMTempValue = 0;
                    double dConsPerMinute = 0;



                  foreach (var row in calcEntries)
                  {
                    if (row.VersionNr == iOldVersionNr)
                    {
                      // Rows fall on month starts, so the gap is counted in calendar months; e.g.
                      // 1 Jan to 1 Mar gives 2 and fills one missing month.
                      iMonthSpan = (row.ReadingTime.Year - dDateTime.Year) * 12 + row.ReadingTime.Month - dDateTime.Month;
                      iMinuteSpan = Convert.ToInt32(row.ReadingTime.Subtract(dDateTime).TotalMinutes);
                    }
                    else
                    {
                      // A version's first anchor only sets the baseline; its Consumption, which is
                      // the previous version's final-month usage, is kept so it can be folded into
                      // the next month.
                      iMonthSpan = 0;
                      iMinuteSpan = 0;
                      dMTempStartValue = row.MeterQuantity;
                      dOldConsumption = row.Consumption;
                    }

                    // Fires when anchors are two or more months apart, i.e. whole months had no
                    // reading.
                    if (iMonthSpan > 1) //Beim ersten Jahreswerte sind noch keien Verbrauchswert berechnet --> dann die Beträge in diesem Jahr ausgeben
                    {
                      dConsPerMinute = (row.MeterQuantity - dMTempStartValue) / iMinuteSpan;
                      for (int i = 1; i <= iMonthSpan - 1; i++)
                      {
                        // The last second before dDateTime plus i months lies in the month being
                        // filled, and its Day is that month's length. E.g. anchors at 1 Jan = 100
                        // and 1 Mar = 159 (59 days): January becomes 100 + 31 = 131, stamped 31
                        // Jan 23:59:59, and February then comes out as 159 - 131 = 28.
                        dMTempValue = dMTempStartValue + (dConsPerMinute * 24 * 60 * dDateTime.AddMonths(i).AddSeconds(-1).Day);
                        StatisticValues.Add(new ReadingItemViewModel
                        {
                          MeterReading_Id = 0,
                          Meter_Id = row.Meter_Id,
                          VersionNr = row.VersionNr,
                          Consumption = (dMTempValue - dMTempStartValue) * iCountDirectionFactor,
                          MeterQuantity = dMTempValue,
                          ReadingTime = dDateTime.AddMonths(i).AddSeconds(-1)
                        });
                        // Chains the fill so each month's consumption is the difference from the
                        // month before.
                        dMTempStartValue = dMTempValue;
                      }
                    }
                    // Only anchors after a version's first one produce an entry, and that entry
                    // covers the month ending one second before the anchor.
                    if (row.VersionNr == iOldVersionNr)
                    {
                      // Applied once per version. Lowering the baseline by the previous version's
                      // final-month usage adds that usage to this version's first reported month;
                      // e.g. baseline 0, carry-over 40 and anchor 25 give 65.
                      if (dOldConsumption != 0)     //beim ersten Lesen einer dann vorhandenen Version den Stanbswert reduzieren
                      {
                        dMTempStartValue = dMTempStartValue - dOldConsumption;
                        dOldConsumption = 0;
                      }
                      StatisticValues.Add(new ReadingItemViewModel
                      {
                        MeterReading_Id = row.MeterReading_Id,
                        Meter_Id = row.Meter_Id,
                        VersionNr = row.VersionNr,
                        Consumption = (row.MeterQuantity - dMTempStartValue) * iCountDirectionFactor,
                        MeterQuantity = row.MeterQuantity,
                        ReadingTime = row.ReadingTime.AddSeconds(-1)
                      });
                     }
                    // Each anchor becomes the baseline for the next one, whatever its version.
                    iOldVersionNr = row.VersionNr;
                    dDateTime = row.ReadingTime;
                    dMTempStartValue = row.MeterQuantity;
                  }
                }
                //calculate Statistic values of 1st, 2st month by day
                if (dStatisticPerDay.Ticks != 0 && calcEntries.Count != 0)  //only if wanted from page
                {
                  //St with last month data
                  var LastMonthEntries = StatisticValues.Where(r => r.ReadingTime.Year == dStatisticPerDay.AddMonths(-1).Year
                                                                  & r.ReadingTime.Month == dStatisticPerDay.AddMonths(-1).Month);
                      // Starting point for the target month: the previous month's total, stamped
                      // just before the target month begins, goes first in the daily list and
                      // carries the level at that boundary.
                      if (LastMonthEntries.Any())
                      {
                        calc1DayEntries.Insert(0, new ReadingItemViewModel
                        {
                          MeterReading_Id = LastMonthEntries.First().MeterReading_Id,
                          Meter_Id = LastMonthEntries.First().Meter_Id,
                          VersionNr = LastMonthEntries.First().VersionNr,
                          Consumption = 0,
                          MeterQuantity = LastMonthEntries.First().MeterQuantity,
                          ReadingTime = LastMonthEntries.First().ReadingTime
                        });
                      }
                  //2Nd with last year last month data
                  LastMonthEntries = StatisticValues.Where(r => r.ReadingTime.Year == dStatisticPerDay.AddYears(-1).AddMonths(-1).Year
                                                                  & r.ReadingTime.Month == dStatisticPerDay.AddYears(-1).AddMonths(-1).Month);
                  // The same starting point for the year-earlier series, taken from the month
                  // before the year-earlier month.
                  if (LastMonthEntries.Any())
                  {
                    calc2DayEntries.Insert(0, new ReadingItemViewModel
                    {
                      MeterReading_Id = LastMonthEntries.First().MeterReading_Id,
                      Meter_Id = LastMonthEntries.First().Meter_Id,
                      VersionNr = LastMonthEntries.First().VersionNr,
                      Consumption = 0,
                      MeterQuantity = LastMonthEntries.First().MeterQuantity,
                      ReadingTime = LastMonthEntries.First().ReadingTime
                    });
                  }
                  //last month data
                  LastMonthEntries = StatisticValues.Where(r => r.ReadingTime.Year == dStatisticPerDay.Year
                                                                & r.ReadingTime.Month == dStatisticPerDay.Month);
                  // The target month's own total, stamped at its last second, is appended as the
                  // closing point, so days after the last reading are spread up to the month end.
                  if (LastMonthEntries.Any())
                  {
                    calc1DayEntries.Add(new ReadingItemViewModel
                    {
                      MeterReading_Id = LastMonthEntries.First().MeterReading_Id,
                      Meter_Id = LastMonthEntries.First().Meter_Id,
                      VersionNr = LastMonthEntries.First().VersionNr,
                      Consumption = 0,
                      MeterQuantity = LastMonthEntries.First().MeterQuantity,
                      ReadingTime = LastMonthEntries.First().ReadingTime
                    });
                  }
                  //last year data
                  LastMonthEntries = StatisticValues.Where(r => r.ReadingTime.Year == dStatisticPerDay.AddYears(-1).Year
                                                                  & r.ReadingTime.Month == dStatisticPerDay.AddYears(-1).Month);
                  // Closing point for the year-earlier month.
                  if (LastMonthEntries.Any())
                  {
                    calc2DayEntries.Add(new ReadingItemViewModel
                    {
                      MeterReading_Id = LastMonthEntries.First().MeterReading_Id,
                      Meter_Id = LastMonthEntries.First().Meter_Id,
                      VersionNr = LastMonthEntries.First().VersionNr,
                      Consumption = 0,
                      MeterQuantity = LastMonthEntries.First().MeterQuantity,
                      ReadingTime = LastMonthEntries.First().ReadingTime
                    });
                  }

                  //1St 
                  if (calc1DayEntries.Count != 0)
                  {
                    // Daily pass over the points in list order, spreading each interval's usage
                    // evenly per minute across calendar days. The version test resets state at the
                    // first point and at each version change.
                    var dNegotiateDate = calc1DayEntries[0].ReadingTime;
                    int iVersionNr = 0;
                    int iDays = 0;
                    int iMinutes = 0;
                    int iOldMinutes = 0;

                    double dMTempValue = 0;
                    double dOldMeterQuantity = 0;
                    double dConsPerMinute = 0;



                    foreach (var row in calc1DayEntries)
                    {
                      if (row.VersionNr == iVersionNr)
                      {
                        // Counts calendar days between the two dates and ignores time of day;
                        // iMinutes is the exact interval used for the rate.
                        iDays = row.ReadingTime.Date.Subtract(dNegotiateDate.Date).Days;
                        iMinutes = Convert.ToInt32(row.ReadingTime.Subtract(dNegotiateDate).TotalMinutes);
                      }
                      else
                      {
                        iDays = 0;
                        iMinutes = 0;
                        dOldMeterQuantity = row.MeterQuantity;

                      }
                      // Points less than a calendar day apart skip the spreading and are merged
                      // below.
                      if (iDays > 0) //Beim ersten Tagesaten sind noch keine Verbrauchswert berechnet --> dann die Beträge in diesem Monatausgeben
                      {
                        dConsPerMinute = (row.MeterQuantity - dOldMeterQuantity) / iMinutes;

                        for (int i = 0; i <= iDays - 1; i++)
                        {
                          // Day 0 is the rest of the previous point's day, from its time of day
                          // (iOldMinutes) to midnight, and it tops up the day entry already made
                          // for that point.
                          if (i==0)
                          {
                              if (StatisticPerDayValues.Count != 0)
                              {
                                dMTempValue = dOldMeterQuantity + dConsPerMinute * (24 * 60 - iOldMinutes);
                                StatisticPerDayValues.Last().MeterQuantity = dMTempValue;
                                StatisticPerDayValues.Last().Consumption = StatisticPerDayValues.Last().Consumption + (dConsPerMinute * (24 * 60 - iOldMinutes) * iCountDirectionFactor);
                              }
                              else
                              {
                                // With no day entry yet, the remainder is reported only when the
                                // previous point lies in the target month; for the starting point
                                // on the prior month's last second, nothing from the prior month
                                // enters the list.
                                if (dStatisticPerDay.Month == dNegotiateDate.Month)
                                {
                                  dMTempValue = dOldMeterQuantity + dConsPerMinute * (24 * 60 - iOldMinutes);
                                  StatisticPerDayValues.Add(new ReadingItemViewModel
                                  {
                                    MeterReading_Id = 0,
                                    Meter_Id = row.Meter_Id,
                                    VersionNr = row.VersionNr,
                                    Consumption = (dMTempValue - dOldMeterQuantity) * iCountDirectionFactor,
                                    MeterQuantity = dMTempValue,
                                    ReadingTime = dNegotiateDate.AddDays(i)
                                  });
                                }
                                else
                                  dMTempValue = dOldMeterQuantity;
                              }
                            }
                          else
                          {
                            // Later days are whole days at the same rate, stamped at the previous
                            // point's date plus i with its time of day. E.g. 5 Mar 18:00 at 500 to
                            // 7 Mar 06:00 at 536 gives a rate of 36/2160; day 0 adds 6 to 5 Mar
                            // (506), day 1 gives 6 Mar at 530, and the reading's own entry gets
                            // 536 - 530 = 6.
                            dMTempValue = dOldMeterQuantity + dConsPerMinute * 24 * 60;
                            StatisticPerDayValues.Add(new ReadingItemViewModel
                            {
                              MeterReading_Id = 0,
                              Meter_Id = row.Meter_Id,
                              VersionNr = row.VersionNr,
                              Consumption = (dMTempValue - dOldMeterQuantity) * iCountDirectionFactor,
                              MeterQuantity = dMTempValue,
                              ReadingTime = dNegotiateDate.AddDays(i)
                            });
                          }
                          // After the loop this holds the level at midnight at the start of the
                          // current point's day.
                          dOldMeterQuantity = dMTempValue;
                        }
                      }
                      if (row.VersionNr == iVersionNr)
                      {
                        // A second point on the same day is folded into that day's entry instead
                        // of adding another.
                        if (row.ReadingTime.Date == dNegotiateDate.Date)  //nächstes Guthaben ist am gleichen Tag
                        {
                          if (StatisticPerDayValues.Count != 0)
                          {
                            StatisticPerDayValues.Last().MeterQuantity = row.MeterQuantity;
                            StatisticPerDayValues.Last().Consumption = StatisticPerDayValues.Last().Consumption + ((row.MeterQuantity - dOldMeterQuantity) * iCountDirectionFactor);
                          }
                        }
                        else                                        //Ein Tagesbetrag gefunden
                        {
                          // Otherwise the point opens its own day, with consumption counted from
                          // the midnight level where the spreading loop ended.
                          StatisticPerDayValues.Add(new ReadingItemViewModel
                          {
                            MeterReading_Id = row.MeterReading_Id,
                            Meter_Id = row.Meter_Id,
                            VersionNr = row.VersionNr,
                            Consumption = (row.MeterQuantity - dOldMeterQuantity) * iCountDirectionFactor,
                            MeterQuantity =row.MeterQuantity ,
                            ReadingTime = row.ReadingTime
                          });
                        }
                      }
                      iVersionNr = row.VersionNr;
                      dNegotiateDate = row.ReadingTime;
                      // Rounded minutes since midnight, used as the start of the next interval's
                      // day-0 remainder.
                      iOldMinutes = Convert.ToInt32(row.ReadingTime.TimeOfDay.TotalMinutes);
                      dOldMeterQuantity = row.MeterQuantity;
                    }
                    //2St 
                    if (calc2DayEntries.Count > 0)
                    {
                      // Repeats the daily pass for the year-earlier month into
                      // StatisticPerDay2Values, and is reached only when the target-month list is
                      // not empty. iOldMinutes is not reset, but each point sets it before the
                      // next interval uses it.
                      dNegotiateDate = calc2DayEntries[0].ReadingTime;
                      iVersionNr = 0;
                      iDays = 0;

                      dMTempValue = 0;
                      dOldMeterQuantity = 0;
                      dConsPerMinute = 0;



                      foreach (var row in calc2DayEntries)
                      {
                        if (row.VersionNr == iVersionNr)
                        {
                          iDays = row.ReadingTime.Date.Subtract(dNegotiateDate.Date).Days;
                          iMinutes = Convert.ToInt32(row.ReadingTime.Subtract(dNegotiateDate).TotalMinutes);
                        }
                        else
                        {
                          iDays = 0;
                          iMinutes = 0;
                          dOldMeterQuantity = row.MeterQuantity;

                        }
                        if (iDays > 0) //Beim ersten Tagesaten sind noch keine Verbrauchswert berechnet --> dann die Beträge in diesem Monatausgeben
                        {
                          dConsPerMinute = (row.MeterQuantity - dOldMeterQuantity) / iMinutes;

                          for (int i = 0; i <= iDays - 1; i++)
                          {
                            if (i == 0)
                            {
                              if (StatisticPerDay2Values.Count != 0)
                              {
                                dMTempValue = dOldMeterQuantity + dConsPerMinute * (24 * 60 - iOldMinutes);
                                StatisticPerDay2Values.Last().MeterQuantity = dMTempValue;
                                StatisticPerDay2Values.Last().Consumption = StatisticPerDay2Values.Last().Consumption + (dConsPerMinute * (24 * 60 - iOldMinutes) * iCountDirectionFactor);
                              }
                              else
                              {
                                // Only the month number is compared; the year-earlier month shares
                                // it with dStatisticPerDay, so the same test serves both series.
                                if (dStatisticPerDay.Month == dNegotiateDate.Month)
                                {
                                  dMTempValue = dOldMeterQuantity + dConsPerMinute * (24 * 60 - iOldMinutes);
                                  StatisticPerDay2Values.Add(new ReadingItemViewModel
                                  {
                                    MeterReading_Id = 0,
                                    Meter_Id = row.Meter_Id,
                                    VersionNr = row.VersionNr,
                                    Consumption = (dMTempValue - dOldMeterQuantity) * iCountDirectionFactor,
                                    MeterQuantity = dMTempValue,
                                    ReadingTime = dNegotiateDate.AddDays(i)
                                  });
                                }
                                else
                                  dMTempValue = dOldMeterQuantity;
                              }
                            }
                            else
                            {
                              dMTempValue = dOldMeterQuantity + dConsPerMinute * 24 * 60;
                              StatisticPerDay2Values.Add(new ReadingItemViewModel
                              {
                                MeterReading_Id = 0,
                                Meter_Id = row.Meter_Id,
                                VersionNr = row.VersionNr,
                                Consumption = (dMTempValue - dOldMeterQuantity) * iCountDirectionFactor,
                                MeterQuantity = dMTempValue,
                                ReadingTime = dNegotiateDate.AddDays(i)
                              });
                            }
                            dOldMeterQuantity = dMTempValue;
                          }
                        }
                        if (row.VersionNr == iVersionNr)
                        {
                          if (row.ReadingTime.Date == dNegotiateDate.Date)  //nächstes Guthaben ist am gleichen Tag
                          {
                            if (StatisticPerDay2Values.Count != 0)
                            {
                              StatisticPerDay2Values.Last().MeterQuantity = row.MeterQuantity;
                              StatisticPerDay2Values.Last().Consumption = StatisticPerDay2Values.Last().Consumption + ((row.MeterQuantity - dOldMeterQuantity) * iCountDirectionFactor);
                            }
                          }
                          else                                        //Ein Tagesbetrag gefunden
                          {
                            StatisticPerDay2Values.Add(new ReadingItemViewModel
                            {
                              MeterReading_Id = row.MeterReading_Id,
                              Meter_Id = row.Meter_Id,
                              VersionNr = row.VersionNr,
                              Consumption = (row.MeterQuantity - dOldMeterQuantity) * iCountDirectionFactor,
                              MeterQuantity = row.MeterQuantity,
                              ReadingTime = row.ReadingTime
                            });
                          }
                        }
                        iVersionNr = row.VersionNr;
                        dNegotiateDate = row.ReadingTime;
                        iOldMinutes = Convert.ToInt32(row.ReadingTime.TimeOfDay.TotalMinutes);
                        dOldMeterQuantity = row.MeterQuantity;
                      }
                    }
                  }
                }


                // Reached only when every step above finished without an exception.
                this.IsDataLoaded = true;
                // Drops the local references to query results and temporary lists; the output
                // collections hold their own newly built objects.
                masterEntries = null;
                versionEntries = null;
                readingEntries = null;
                calcEntries = null;
                calc1DayEntries = null;
                calc2DayEntries = null;
                conn = null;
            }
            catch (Exception ex)
            {
                // Hands any failure to AppGlobal.ErrorHandler; LoadData then completes normally,
                // so awaiting callers see no exception.
                AppGlobal.ErrorHandler(ex, "", true,true,"");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so the null check and the call use the same
        /// delegate even if a subscriber detaches in between.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
       
 
       public MeterViewModel GetCopy()
        {
          // MemberwiseClone is shallow: the copy shares Item and every collection with this
          // instance, so a later LoadData on either one clears and refills data that the other
          // also shows.
          return (MeterViewModel)this.MemberwiseClone();

        }

   
    }
}
