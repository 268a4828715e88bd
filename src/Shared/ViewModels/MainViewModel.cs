/*
 * Acts as the central view model over a local SQLite database of meters, meter groups, meter
 * versions, readings, relations and stored files. LoadData reads the chosen tables into observable
 * collections, then builds the nested Topics tree and its flattened TopicsFlat list from the
 * in-memory Items and Groups, so those two lists must be current before a tree rebuild. The
 * Add..., Update... and Delete... methods each open their own connection and write with SQL.
 * Afterwards they either reload views through LoadData or patch the collections and tree in place
 * with the Topic helpers. Most deletions only set DELETION_TIME; DeleteAllFlaggedRecords later
 * purges flagged rows and unreferenced images, and each reading's consumption is kept as its
 * quantity minus the previous reading's quantity or the version's start quantity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SQLite;
using VELROREN;
using System.Collections;
using VELROREN.Data;
using VELROREN.ViewModels;

namespace Shared.ViewModels
{
    /// <summary>
    /// Holds every collection the views bind to. The collections are created once in the
    /// constructor and later cleared and refilled rather than replaced, so existing bindings keep
    /// receiving changes across reloads. Only SampleProperty raises PropertyChanged; the collection
    /// properties and IsDataLoaded do not notify when reassigned.
    /// </summary>
    public class MainViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The numeric values match the UniqueId strings "0", "1" and "2" of the Directions entries
        /// that LoadData builds, so a selected Directions entry corresponds to one of these values
        /// by number.
        /// </summary>
        public enum eCountDirections
        {
            Ascending = 0,
            Descending = 1,
            Bidirectional = 2
        }
        /// <summary>
        /// Selects which sections of LoadData run. AllViews runs every section and is the only
        /// value that also fills Directions. Topics alone rebuilds the tree from whatever Items and
        /// Groups currently hold, without querying the database for them.
        /// </summary>
        public enum eViews
        {
            AllViews = 0,
            Items = 1,
            Groups = 2,
            Topics = 3,
            Relations = 4
        }
        /// <summary>
        /// Creates every collection empty up front; LoadData and the update methods only call
        /// Clear, Add and Remove on them, so they must exist before the first load.
        /// </summary>
        public MainViewModel()
        {
            Items = new ObservableCollection<VELROREN.ViewModels.ItemViewModel>();  // Meters
            Readings = new ObservableCollection<ReadingItemViewModel>();  // Readings
            Versions = new ObservableCollection<VersionItemViewModel>();  // Versions
            Categories = new ObservableCollection<VELROREN.ViewModels.ItemViewModel>();  // Meter Categories
            Groups = new ObservableCollection<VELROREN.ViewModels.ItemViewModel>();
            Topics = new ObservableCollection<Topic>();
            TopicsFlat = new ObservableCollection<TopicFlat>();
            Directions = new ObservableCollection<VELROREN.ViewModels.ItemViewModel>();
            Relations = new ObservableCollection<VELROREN.ViewModels.ItemViewModel>();
        }


        public ObservableCollection<VELROREN.ViewModels.ItemViewModel> Items { get; set; }
        public ObservableCollection<ReadingItemViewModel> Readings { get; set; }
        public ObservableCollection<VersionItemViewModel> Versions { get; set; }
        public ObservableCollection<VELROREN.ViewModels.ItemViewModel> Categories { get; set; }
        public ObservableCollection<VELROREN.ViewModels.ItemViewModel> Groups { get; set; }
        public ObservableCollection<Topic> Topics { get; set; }
        public ObservableCollection<TopicFlat> TopicsFlat { get; set; }
        public ObservableCollection<VELROREN.ViewModels.ItemViewModel> Directions { get; set; }
        public ObservableCollection<VELROREN.ViewModels.ItemViewModel> Relations { get; set; }

        public static string ArrowImagePathExpanded { get; set; } = "arrow_state_black_expanded.png";
        public static string ArrowImagePathCollapsed { get; set; } = "arrow_state_black_right.png";

        /// <summary>
        /// Ids of the synthetic leading entries in Groups and Categories. They are not numeric, so
        /// they cannot equal a UniqueId read from the integer id columns. They also cannot be
        /// passed to Convert.ToInt32, which is why the tree code filters these entries out by their
        /// Content value.
        /// </summary>
        public string UniqueID_AdditionalEntry1 { get; set; } = "@@@1";
        public string UniqueID_AdditionalEntry2 { get; set; } = "@@@2";
        public string UniqueID_AdditionalEntry3 { get; set; } = "@@@3";

        private string _sampleProperty = "Sample Runtime Property Value";
        /// <summary>
        /// The setter calls Equals on the incoming value, so null must not be assigned.
        /// PropertyChanged fires only when the new text differs from the stored one.
        /// </summary>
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
        /// Set to true at the end of any LoadData call that completes, whichever view was
        /// requested. An exception inside LoadData skips the assignment and leaves the previous
        /// value.
        /// </summary>
        public bool IsDataLoaded { get; set; }
        public static System.Collections.ObjectModel.ObservableCollection<string> ImportReadings;
        public Int32 CLNT { get; set; }
        /// <summary>
        /// if true, set deletion flag
        /// if false, delete detail records
        /// </summary>
        public bool SetDeleteTimeForDetailData { get; set; }

        /// <summary>
        /// Prepares data access, then returns the database name and version joined by one space.
        /// Any exception goes to AppGlobal.ErrorHandler and yields an empty string.
        /// </summary>
        public async Task<string> LoadData_TEST()
        {
            try
            {
                var s = "";

                await VELROREN.Data.MainDataSource.PrepareDataAccess();

                s = await VELROREN.Data.MainDataSource.getDbName("");
                s += " ";
                s += await VELROREN.Data.MainDataSource.getDbVersion("");
                return s;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return "";
            }
        }

        /// <summary>
        /// Shortcut that reloads every view, including Directions.
        /// </summary>
        public async Task LoadData()
        {
            await LoadData(eViews.AllViews);
        }

        /// <summary>
        /// Runs the sections in a fixed order: meters, groups, tree, relations, directions. The
        /// tree section reads the in-memory Items and Groups rather than the database, so it must
        /// run after them; calling with Topics alone reuses the current lists. All sections share
        /// one connection. An exception in any section stops the remaining ones, skips setting
        /// IsDataLoaded and is passed to AppGlobal.ErrorHandler.
        /// </summary>
        public async Task LoadData(eViews eLoadViews)
        {
            try
            {
                string sSql = null;
                await VELROREN.Data.MainDataSource.PrepareDataAccess();
                // The second argument is sqlite-net's storeDateTimeAsTicks flag; false stores
                // DateTime values as text. Every connection opened in this class passes the same
                // value.
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                var sDefaultImagePath = VELROREN.Data.MainDataSource.DefaultImagePath;
                var sDefaultGroupImagePath = VELROREN.Data.MainDataSource.DefaultGroupImagePath;
                VELROREN.ViewModels.ItemViewModel item;

                if (eLoadViews == eViews.AllViews | eLoadViews == eViews.Items)
                {
                    Items.Clear();
                    // Subtitle carries the category and Content the group id as text, with a
                    // missing group read as 0. The tree section later treats Content "0" as a
                    // meter without a group. Lower(Title) sorts case-insensitively and Title
                    // breaks ties, so "apple" and "Apple" stay adjacent in a fixed order.
                    sSql = "SELECT Meter_Id AS UniqueId, Title,  IfNull(Category, '') AS Subtitle, IfNull(Description, '') AS Description, IfNull(Group_ID, 0) AS Content, IfNull(ImagePath, '" + sDefaultImagePath + "') AS ImagePath FROM MeterMaster_T WHERE DELETION_TIME Is Null";
                    sSql += " ORDER BY Lower(Title), Title";
                    var itemEntries = await conn.QueryAsync<VELROREN.ViewModels.ItemViewModel>(sSql);
                    if (itemEntries.Count > 0)
                    {
                        foreach (VELROREN.ViewModels.ItemViewModel ii in itemEntries)
                        {
                            item = ii;
                            // A meter without a title gets the example title and category from
                            // mdlFunctions.Literal, and the pair is written back so the row stays
                            // filled. A failed write is ignored, and the values are still shown
                            // for this load.
                            if (string.IsNullOrEmpty(item.Title))
                            {
                                item.Title = VELROREN.mdlFunctions.Literal("Beispiel-Zähler", "InitialExampleMeterTitle");
                                item.Subtitle = VELROREN.mdlFunctions.Literal("Stromzähler", "InitialExampleMeterCategory");
                                try
                                {
                                    sSql = "UPDATE MeterMaster_T  SET Title = ? " + " , Category = ? " + " WHERE Meter_Id = " + item.UniqueId;
                                    await conn.ExecuteAsync(sSql,
                                        item.Title,
                                        item.Subtitle);
                                }
                                catch { }
                            }
                            if (string.IsNullOrEmpty(item.ImagePath) || item.ImagePath == "ms-appdata:///local/Default.png" || item.ImagePath == "assets/Default.png" || item.ImagePath == "ms-appdata:///local/DefaultMeter.png" || item.ImagePath == "assets/DefaultMeter.png")
                            {
                                item.ImagePath = sDefaultImagePath;
                            }
                            else if (item.ImagePath != sDefaultImagePath)
                            {
                                item.ImagePath = System.IO.Path.Combine(VELROREN.AppGlobal.localFolderPath, System.IO.Path.GetFileName(item.ImagePath));
                            }
                            Items.Add(new VELROREN.ViewModels.ItemViewModel()
                            {
                                UniqueId = item.UniqueId,
                                ImagePath = item.ImagePath,
                                Title = item.Title,
                                Subtitle = item.Subtitle,   // item.Category val in var Topics
                                Description = item.Description,
                                Content = item.Content
                            });
                        }
                    }
                    // Categories is rebuilt here. The number of meters just read becomes the count
                    // shown on its two leading entries.
                    await LoadCategories(conn, itemEntries.Count);
                    itemEntries = null;
                }

                if (eLoadViews == eViews.AllViews | eLoadViews == eViews.Groups)
                {
                    Groups.Clear();
                    // Both synthetic entries have Content "". The tree section only looks for
                    // Content "0" or a group id, so it never places them in the tree.
                    Groups.Add(new VELROREN.ViewModels.ItemViewModel() { UniqueId = UniqueID_AdditionalEntry1, Title = VELROREN.mdlFunctions.Literal("<all>", "SYS_LitListAll"), Subtitle = " ", Content = "" });      // don't change unique ID of "<all>"
                    Groups.Add(new VELROREN.ViewModels.ItemViewModel() { UniqueId = UniqueID_AdditionalEntry2, Title = " ", Subtitle = VELROREN.mdlFunctions.Literal("<new group>", "LitListNewGroup"), Content = "" });     // change unique ID of "new meter category" in setting.tk.settingsviewmodel
                    // Content carries the parent group id, with 0 for a top-level group, and
                    // Subtitle repeats the title.
                    sSql = "SELECT Group_ID AS UniqueId, Title,  Title AS Subtitle, IfNull(Description, '') AS Description, IfNull(RelatedGroup_ID, 0) AS Content, IfNull(ImagePath, '" + sDefaultGroupImagePath + "') AS ImagePath FROM MeterGroup_T WHERE DELETION_TIME Is Null";
                    sSql += " ORDER BY Lower(Title), Title";
                    var itemEntries = await conn.QueryAsync<VELROREN.ViewModels.ItemViewModel>(sSql);
                    if (itemEntries.Count > 0)
                    {
                        foreach (VELROREN.ViewModels.ItemViewModel ii in itemEntries)
                        {
                            item = ii;
                            // Same fill-in as for meters: an untitled group gets the example
                            // title, which is written back. A failed write is ignored.
                            if (string.IsNullOrEmpty(item.Title))
                            {
                                item.Title = VELROREN.mdlFunctions.Literal("Gruppe 1", "InitialExampleGroupTitle");
                                item.Subtitle = item.Title;
                                try
                                {
                                    sSql = "UPDATE MeterGroup_T  SET Title = ? "
                                        + " WHERE Group_ID = " + item.UniqueId;
                                    await conn.ExecuteAsync(sSql,
                                                        item.Title);
                                }
                                catch { }
                            }
                            // Group paths are compared with the default group file name, bare and
                            // with the ms-appdata and assets prefixes. The SQL already substitutes
                            // the default for NULL, so only an empty stored string reaches the ""
                            // test.
                            if (item.ImagePath == "" || item.ImagePath == "ms-appdata:///local/" + sDefaultGroupImagePath || item.ImagePath == "assets/" + sDefaultGroupImagePath)
                            {
                                item.ImagePath = sDefaultGroupImagePath;
                            }
                            else if (item.ImagePath != sDefaultGroupImagePath)
                            {
                                item.ImagePath = System.IO.Path.Combine(VELROREN.AppGlobal.localFolderPath, System.IO.Path.GetFileName(item.ImagePath));
                            }
                            Groups.Add(new VELROREN.ViewModels.ItemViewModel()
                            {
                                UniqueId = item.UniqueId,
                                ImagePath = item.ImagePath,
                                Title = item.Title,
                                Subtitle = item.Subtitle,
                                Content = item.Content,
                                Description = item.Description
                            });
                        }
                    }
                    itemEntries = null;
                }

                // Builds Topics as a nested tree and TopicsFlat as the same entries in display
                // order with indent margins. Meters without a group come first at the top level.
                // Each top-level group then follows, with its contents added by TopicGetSubItems.
                // Groups pass true as the third flag of Topic and TopicFlat, and meters pass
                // false.
                if (eLoadViews == eViews.AllViews | eLoadViews == eViews.Topics)
                {
                    var bDisplayAsExpanded = false;
                    Topics.Clear();
                    TopicsFlat.Clear();
                    // add items with no group assignment
                    foreach (VELROREN.ViewModels.ItemViewModel ei in Items.OrderBy(e => e.Title).Where(q => q.Content == "0"))
                    {
                        // UniqueId and Content come from integer id columns, so Convert.ToInt32
                        // succeeds here. The last TopicFlat argument, read back later as Margin,
                        // is 0 at the top level.
                        Topics.Add(new Topic(ei.Title, Convert.ToInt32(ei.UniqueId), Convert.ToInt32(ei.Content), false, false, false, ei.ImagePath));
                        TopicsFlat.Add(new TopicFlat(ei.Title, Convert.ToInt32(ei.UniqueId), Convert.ToInt32(ei.Content), false, false, false, true, ei.ImagePath, 0));
                    }
                    var items = Groups.OrderBy(group => group.Title).Where(group => group.Content == "0");
                    // With fewer than five top-level groups, every top-level group starts
                    // expanded: three groups open expanded, while five or more start collapsed.
                    // Count() runs the query once here, and the foreach runs it again.
                    if (items.Count() < 5) { bDisplayAsExpanded = true; }
                    foreach (VELROREN.ViewModels.ItemViewModel group in items)
                    {
                        Topic parent = new Topic(group.Title, Convert.ToInt32(group.UniqueId), Convert.ToInt32(group.Content), bDisplayAsExpanded, false, true, group.ImagePath);
                        TopicsFlat.Add(new TopicFlat(group.Title, Convert.ToInt32(group.UniqueId), Convert.ToInt32(group.Content), bDisplayAsExpanded, false, true, true, group.ImagePath, 0));
                        // TopicGetSubItems reads the margin of the last TopicsFlat entry, so the
                        // group's own flat entry must be added just before this call. Its children
                        // then get that margin plus 28.
                        TopicGetSubItems(ref parent);
                        Topics.Add(parent);
                    }
                }

                if (eLoadViews == eViews.AllViews | eLoadViews == eViews.Relations)
                {
                    Relations.Clear();
                    // m1 is an inner join, so a relation without a matching first-meter row is
                    // dropped. The other seven meters are left joins and may be absent. Subtitle
                    // joins the four first-side meter titles and Content the four second-side
                    // titles, with " + " between them.
                    sSql = "SELECT r.Relation_Id AS UniqueId, r.Title, m1.Title || ' + ' || IfNull(m1b.Title, '') || ' + ' || IfNull(m1c.Title, '') || ' + ' || IfNull(m1d.Title, '') AS Subtitle, IfNull(r.Description, '') AS Description, IfNull(m2.Title, '') || ' + ' || IfNull(m2b.Title, '') || ' + ' || IfNull(m2c.Title, '') || ' + ' || IfNull(m2d.Title, '') AS Content, IfNull(r.ImagePath, '') AS ImagePath FROM MeterRelation_T AS r INNER JOIN MeterMaster_T AS m1 ON r.Meter1_Id = m1.Meter_Id LEFT JOIN MeterMaster_T AS m2 ON r.Meter2_Id = m2.Meter_Id LEFT JOIN MeterMaster_T AS m1b ON r.Meter1b_Id = m1b.Meter_Id LEFT JOIN MeterMaster_T AS m2b ON r.Meter2b_Id = m2b.Meter_Id LEFT JOIN MeterMaster_T AS m1c ON r.Meter1c_Id = m1c.Meter_Id LEFT JOIN MeterMaster_T AS m2c ON r.Meter2c_Id = m2c.Meter_Id LEFT JOIN MeterMaster_T AS m1d ON r.Meter1d_Id = m1d.Meter_Id LEFT JOIN MeterMaster_T AS m2d ON r.Meter2d_Id = m2d.Meter_Id WHERE r.DELETION_TIME Is Null AND m1.DELETION_TIME Is Null AND m2.DELETION_TIME Is Null";
                    sSql += " ORDER BY r.Title, m1.Title, m2.Title";
                    var itemEntries = await conn.QueryAsync<VELROREN.ViewModels.ItemViewModel>(sSql);
                    if (itemEntries.Count > 0)
                    {
                        foreach (VELROREN.ViewModels.ItemViewModel ii in itemEntries)
                        {
                            item = ii;
                            // Relation images use the same mapping as meters, including the meter
                            // default image for empty paths.
                            if (string.IsNullOrEmpty(item.ImagePath) || item.ImagePath == "ms-appdata:///local/Default.png" || item.ImagePath == "assets/Default.png" || item.ImagePath == "ms-appdata:///local/DefaultMeter.png" || item.ImagePath == "assets/DefaultMeter.png")
                            {
                                item.ImagePath = sDefaultImagePath;
                            }
                            else if (item.ImagePath != sDefaultImagePath)
                            {
                                item.ImagePath = System.IO.Path.Combine(VELROREN.AppGlobal.localFolderPath, System.IO.Path.GetFileName(item.ImagePath));
                            }
                            // Trimming spaces and plus signs removes the separators that absent
                            // meters leave at the ends, so "Main + Sub +  + " becomes "Main +
                            // Sub". Separators between two present titles remain.
                            Relations.Add(new VELROREN.ViewModels.ItemViewModel()
                            {
                                UniqueId = item.UniqueId,
                                ImagePath = item.ImagePath,
                                Title = item.Title,
                                Subtitle = item.Subtitle.Trim(new char[]{' ', '+'}),
                                Description = item.Description,
                                Content = item.Content.Trim(new char[] { ' ', '+' })
                            });
                        }
                    }
                    itemEntries = null;
                }

                // Only a full load fills Directions. Its UniqueIds "0", "1" and "2" mirror
                // eCountDirections.
                if (eLoadViews == eViews.AllViews)
                {
                    Directions.Clear();
                    Directions.Add(new VELROREN.ViewModels.ItemViewModel() { UniqueId = "0", Title = VELROREN.mdlFunctions.Literal("Ascending", "LitCountAsc") });
                    Directions.Add(new VELROREN.ViewModels.ItemViewModel() { UniqueId = "1", Title = VELROREN.mdlFunctions.Literal("Descending (e.g. tank capacity)", "LitCountDesc") });
                    Directions.Add(new VELROREN.ViewModels.ItemViewModel() { UniqueId = "2", Title = VELROREN.mdlFunctions.Literal("Bidirectional", "LitCountBidirectional") });
                }

                IsDataLoaded = true;
                conn = null;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex, "LoadData MVM");
            }
        }


        /// <summary>
        /// Counts live meters per category, with NULL and empty categories grouped together under
        /// the key ''. Both synthetic entries start with iRowCount. The blank-category group, when
        /// present, overwrites the count of the second entry: for 5 meters of which 2 have no
        /// category, the first entry shows 5 and the second 2. Every other category becomes one
        /// entry whose UniqueId, Title and Subtitle are the category text. Exceptions are not
        /// caught here and reach the caller.
        /// </summary>
        private async Task LoadCategories(SQLite.SQLiteAsyncConnection conn, int iRowCount)
        {
            var sSql = "SELECT IfNull(Category, '') AS UniqueId, '' AS Title, '' AS Subtitle, '' AS Description, Count(Meter_Id) AS Content, '' AS ImagePath FROM MeterMaster_T WHERE DELETION_TIME Is Null";
            sSql += " GROUP BY IfNull(Category, '') ORDER BY Lower(Category), Category";
            var items = await conn.QueryAsync<VELROREN.ViewModels.ItemViewModel>(sSql);
            Categories.Clear();
            Categories.Add(new VELROREN.ViewModels.ItemViewModel() { UniqueId = UniqueID_AdditionalEntry1, Title = VELROREN.mdlFunctions.Literal("<all>", "SYS_LitListAll"), Subtitle = " ", Content = iRowCount.ToString() });      // don't change unique ID of "<all>"
            Categories.Add(new VELROREN.ViewModels.ItemViewModel() { UniqueId = UniqueID_AdditionalEntry2, Title = " ", Subtitle = VELROREN.mdlFunctions.Literal("<new meter type>", "LitListNewMeterType"), Content = iRowCount.ToString() });   // change unique ID of "new meter category" in setting.tk.settingsviewmodel
            if (items.Count > 0)
            {
                foreach (VELROREN.ViewModels.ItemViewModel item in items)
                {
                    if (!string.IsNullOrEmpty(item.UniqueId))
                    {
                        Categories.Add(new VELROREN.ViewModels.ItemViewModel() { UniqueId = item.UniqueId, Title = item.UniqueId, Subtitle = item.UniqueId, Content = item.Content.ToString() });
                    }
                    else
                    {
                        Categories[1].Content = item.Content.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Collects the distinct stored image paths of meters and of groups and cuts each to its
        /// file name. Rows whose path is NULL are skipped. Paths are distinct within each table
        /// only, so a file used by both a meter and a group is listed twice. On an exception, the
        /// names gathered so far are returned.
        /// </summary>
        public async Task<List<string>> GetImageFileList()
        {
            var lst = new List<string>();
            try
            {
                await VELROREN.Data.MainDataSource.PrepareDataAccess();
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);

                string sSql = null;

                // get each card image files (only first image is stored)
                sSql = "SELECT '' AS UniqueId, '' AS Title, '' AS Subtitle, '' AS Description, '' AS Content, IfNull(ImagePath, '') AS ImagePath FROM MeterMaster_T WHERE Not ImagePath Is Null GROUP BY ImagePath ORDER BY ImagePath";
                var items = await conn.QueryAsync<VELROREN.ViewModels.ItemViewModel>(sSql);
                if (items.Count > 0)
                {
                    foreach (VELROREN.ViewModels.ItemViewModel o in items)
                    {
                        lst.Add(System.IO.Path.GetFileName(o.ImagePath));
                    }
                }

                // get each group image files (only first image is stored)
                sSql = "SELECT '' AS UniqueId, '' AS Title, '' AS Subtitle, '' AS Description, '' AS Content, IfNull(ImagePath, '') AS ImagePath FROM MeterGroup_T WHERE Not ImagePath Is Null GROUP BY ImagePath ORDER BY ImagePath";
                items = await conn.QueryAsync<VELROREN.ViewModels.ItemViewModel>(sSql);
                if (items.Count > 0)
                {
                    foreach (VELROREN.ViewModels.ItemViewModel o in items)
                    {
                        lst.Add(System.IO.Path.GetFileName(o.ImagePath));
                    }
                }

                conn = null;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
            }
            return lst;
        }

        /// <summary>
        /// Builds export text with one list entry per line. Each live meter gets a line with title,
        /// category and description. Each of its live versions then gets a line with version
        /// number, meter number, install time and start quantity. Each reading of that version gets
        /// a line with two empty fields, then time, quantity and consumption. An empty line closes
        /// each meter. Dates and numbers are written with ToString in the current culture, and on
        /// an exception the lines built so far are returned.
        /// </summary>
        public async Task<Collection<string>> GetExportCollection()
        {
            var coll = new Collection<string>();
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);

                string sSql = null;
                // With no CsvSeparator setting, the separator is ",", or ";" when the current
                // culture already uses "," as its decimal separator. A setting of "tab", in any
                // letter case, selects the tab constant. When a configured separator equals the
                // decimal separator, sReplacement becomes ".", so "12,5" is written as "12.5" with
                // separator ",". In every other case, separator characters inside values are
                // removed, so "A;B" becomes "AB" with ";".
                var sTZ = AppGlobal.getRoamingSetting("CsvSeparator", "").ToString();
                string sReplacement = "";
                if (string.IsNullOrEmpty(sTZ))
                {
                    sTZ = ",";
                    if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",") sTZ = ";";
                }
                else
                {
                    if (sTZ.ToLower() == "tab") sTZ = VELROREN.Constants.vbTab;
                    if (sTZ == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) sReplacement = ".";
                }
                // Meter
                sSql = "SELECT Meter_Id AS UniqueId, Title,  IfNull(Category, '') AS Subtitle, IfNull(Description, '') AS Description, IfNull(Group_ID, 0) AS Content, IfNull(ImagePath, '') AS ImagePath FROM MeterMaster_T WHERE DELETION_TIME Is Null ORDER BY Lower(Title), Title";
                var itemEntries = await conn.QueryAsync<VELROREN.ViewModels.ItemViewModel>(sSql);
                if (itemEntries.Count > 0)
                {
                    foreach (VELROREN.ViewModels.ItemViewModel counter in itemEntries)
                    {
                        // Untitled meters are exported under the same example title LoadData
                        // shows, but nothing is written back here.
                        if (string.IsNullOrEmpty(counter.Title))
                        {
                            counter.Title = VELROREN.mdlFunctions.Literal("Beispiel-Zähler", "InitialExampleMeterTitle");
                        }
                        coll.Add(counter.Title.Replace(sTZ, sReplacement) + sTZ + counter.Subtitle.Replace(sTZ, sReplacement) + sTZ + counter.Description.Replace(sTZ, sReplacement));
                        // Version
                        sSql = "SELECT Meter_Id, VersionNr, ifNull (MeterNr, '') AS MeterNr, StartQuantity, InstallTime FROM MeterVersion_T WHERE Meter_ID = " + counter.UniqueId + " AND DELETION_TIME Is Null ORDER BY VersionNr";
                        var versions = await conn.QueryAsync<VersionItemViewModel>(sSql);
                        if (versions.Count > 0)
                        {
                            foreach (VersionItemViewModel version in versions)
                            {
                                coll.Add(version.VersionNr.ToString() + sTZ + version.MeterNr.Replace(sTZ, sReplacement) + sTZ + version.InstallTime.ToString().Replace(sTZ, sReplacement) + sTZ + version.StartQuantity.ToString().Replace(sTZ, sReplacement));
                                // Reading
                                sSql = "SELECT MeterReading_Id, Meter_Id, VersionNr, MeterQuantity, ReadingTime, ifNull (Consumption, 0) AS Consumption, CREATED_TIME FROM MeterReading_T WHERE Meter_ID = " + counter.UniqueId + " AND VersionNr = " + version.VersionNr.ToString() + " AND DELETION_TIME Is Null ORDER BY ReadingTime";
                                var readings = await conn.QueryAsync<ReadingItemViewModel>(sSql);
                                if (readings.Count > 0)
                                {
                                    foreach (ReadingItemViewModel reading in readings)
                                    {
                                        coll.Add(sTZ + sTZ + reading.ReadingTime.ToString().Replace(sTZ, sReplacement) + sTZ + reading.MeterQuantity.ToString().Replace(sTZ, sReplacement) + sTZ + reading.Consumption.ToString().Replace(sTZ, sReplacement));
                                    }
                                }
                            }
                        }
                        coll.Add("");
                    }
                }
                conn = null;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
            }
            return coll;
        }

        /// <summary>
        /// Replaces the readings of a meter's latest version with rows from an imported table. It
        /// first reads the next free reading id, the meter's highest version number (1 when none
        /// exists) and that version's start quantity. It then flags all existing readings of that
        /// version as deleted and parses the rows whose RowNumber lies in the inclusive range from
        /// iRowsFrom to iRowsTo. Column letters A to J map to Col01 to Col10; any other letter
        /// leaves that value unset. Returns the number of inserted readings, or 0 after any
        /// exception.
        /// </summary>
        public static async Task<int> SaveImportReadings(ObservableCollection<VELROREN.ViewModels.ImportItemViewModel> ImportReadingsSplitted,
                string sColReadingTime, string sColMeterQuantity, int iRowsFrom, int iRowsTo, int iMeter_ID)
        {
            var iRet = 0;
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                var iNextID = 0;
                string sSql = "SELECT IfNull(Max(MeterReading_ID), 0) + 1 from MeterReading_T";
                iNextID = await conn.ExecuteScalarAsync<int>(sSql);

                var iVersionNr = 1;
                sSql = "SELECT IfNull(Max(VersionNr), 1) FROM MeterVersion_T WHERE Meter_Id = " + iMeter_ID.ToString();
                iVersionNr = await conn.ExecuteScalarAsync<int>(sSql);

                var dblStartQuantity = 0d;
                sSql = "SELECT IfNull(StartQuantity, 0) FROM MeterVersion_T WHERE Meter_Id = " + iMeter_ID.ToString() + " AND VersionNr = " + iVersionNr.ToString();
                dblStartQuantity = await conn.ExecuteScalarAsync<double>(sSql);

                // delete existing readings
                try
                {
                    // The old readings are flagged with DELETION_TIME whatever
                    // SetDeleteTimeForDetailData holds, since this static method cannot read
                    // instance state. A failure here is ignored and the import continues.
                    sSql = "UPDATE MeterReading_T SET DELETION_TIME = CURRENT_TIMESTAMP WHERE VersionNr = " + iVersionNr.ToString() + " AND Meter_Id = " + iMeter_ID.ToString();
                    await conn.ExecuteAsync(sSql);
                }
                catch { }

                DateTime dReadingTime = System.DateTime.Today;
                double dblMeterQuantity = 0;
                double dblConsumption = 0;
                double dblLastMeterQuantity = dblStartQuantity;
                // Sentinel for a quantity that did not parse. Any reading still holding it is
                // skipped when inserting.
                var dblDefault = -9999.9999;
                var observableColl = new ObservableCollection<ReadingItemViewModel>();
                ReadingItemViewModel u = new ReadingItemViewModel();
                foreach (VELROREN.ViewModels.ImportItemViewModel importRow in ImportReadingsSplitted
                                    .Where(r => r.RowNumber >= iRowsFrom && r.RowNumber <= iRowsTo)
                                    .OrderBy(r => r.RowNumber))
                {
                    // u.ReadingTime is assigned only when the chosen cell parses as a date. The
                    // insert loop later skips readings whose year is 1, the year of
                    // default(DateTime).
                    u = new ReadingItemViewModel();
                    u.MeterQuantity = dblDefault;
                    var sVal = "";
                    switch (sColReadingTime)
                    {
                        case "A":
                            sVal = importRow.Col01;
                            if (DateTime.TryParse(sVal, out dReadingTime))
                            {
                                u.ReadingTime = dReadingTime;
                            }
                            break;
                        case "B":
                            sVal = importRow.Col02;
                            if (DateTime.TryParse(sVal, out dReadingTime))
                            {
                                u.ReadingTime = dReadingTime;
                            }
                            break;
                        case "C":
                            sVal = importRow.Col03;
                            if (DateTime.TryParse(sVal, out dReadingTime))
                            {
                                u.ReadingTime = dReadingTime;
                            }
                            break;
                        case "D":
                            sVal = importRow.Col04;
                            if (DateTime.TryParse(sVal, out dReadingTime))
                            {
                                u.ReadingTime = dReadingTime;
                            }
                            break;
                        case "E":
                            sVal = importRow.Col05;
                            if (DateTime.TryParse(sVal, out dReadingTime))
                            {
                                u.ReadingTime = dReadingTime;
                            }
                            break;
                        case "F":
                            sVal = importRow.Col06;
                            if (DateTime.TryParse(sVal, out dReadingTime))
                            {
                                u.ReadingTime = dReadingTime;
                            }
                            break;
                        case "G":
                            sVal = importRow.Col07;
                            if (DateTime.TryParse(sVal, out dReadingTime))
                            {
                                u.ReadingTime = dReadingTime;
                            }
                            break;
                        case "H":
                            sVal = importRow.Col08;
                            if (DateTime.TryParse(sVal, out dReadingTime))
                            {
                                u.ReadingTime = dReadingTime;
                            }
                            break;
                        case "I":
                            sVal = importRow.Col09;
                            if (DateTime.TryParse(sVal, out dReadingTime))
                            {
                                u.ReadingTime = dReadingTime;
                            }
                            break;
                        case "J":
                            sVal = importRow.Col10;
                            if (DateTime.TryParse(sVal, out dReadingTime))
                            {
                                u.ReadingTime = dReadingTime;
                            }
                            break;
                    }

                    sVal = "";
                    switch (sColMeterQuantity)
                    {
                        case "A":
                            sVal = importRow.Col01;
                            break;
                        case "B":
                            sVal = importRow.Col02;
                            break;
                        case "C":
                            sVal = importRow.Col03;
                            break;
                        case "D":
                            sVal = importRow.Col04;
                            break;
                        case "E":
                            sVal = importRow.Col05;
                            break;
                        case "F":
                            sVal = importRow.Col06;
                            break;
                        case "G":
                            sVal = importRow.Col07;
                            break;
                        case "H":
                            sVal = importRow.Col08;
                            break;
                        case "I":
                            sVal = importRow.Col09;
                            break;
                        case "J":
                            sVal = importRow.Col10;
                            break;
                    }
                    try
                    {
                        // Rewrites the quantity text to suit the current decimal separator before
                        // parsing. With "," as decimal separator: "12.5" becomes "12,5";
                        // "1,234.5", where the dot follows the comma, becomes "1234,5"; "1.234,5"
                        // is left for TryParse. With "." the same rules run mirrored. A null cell
                        // makes Contains throw, which the empty catch absorbs; TryParse then fails
                        // and the sentinel stays.
                        if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
                        {
                            if (sVal.Contains(".") && sVal.Contains(","))
                            {
                                if (sVal.IndexOf('.') > sVal.IndexOf(','))
                                {
                                    sVal = sVal.Replace(",", "");
                                    sVal = sVal.Replace(".", ",");
                                }
                            }
                            else if (sVal.Contains("."))
                            {
                                sVal = sVal.Replace(".", ",");
                            }
                        }
                        else if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".")
                        {
                            if (sVal.Contains(",") && sVal.Contains("."))
                            {
                                if (sVal.IndexOf(',') > sVal.IndexOf('.'))
                                {
                                    sVal = sVal.Replace(".", "");
                                    sVal = sVal.Replace(",", ".");
                                }
                            }
                            else if (sVal.Contains(","))
                            {
                                sVal = sVal.Replace(",", ".");
                            }
                        }
                    }
                    catch { }
                    if (Double.TryParse(sVal, out dblMeterQuantity))
                    {
                        u.MeterQuantity = dblMeterQuantity;
                    }
                    observableColl.Add(u);
                }

                // Readings are inserted in time order, not in import row order, and consumption is
                // computed against the previous inserted reading. With start quantity 100 and
                // readings of 120 and 150, the stored consumptions are 20 and 30. Skipped rows do
                // not advance the previous quantity. Ids are assigned consecutively from the value
                // read at the start.
                foreach (ReadingItemViewModel r in observableColl.OrderBy(r => r.ReadingTime))
                {
                    if (r.ReadingTime.Year != 1 && r.MeterQuantity != dblDefault)
                    {
                        dblConsumption = r.MeterQuantity - dblLastMeterQuantity;
                        dblLastMeterQuantity = r.MeterQuantity;
                        sSql = "INSERT INTO MeterReading_T "
                                + " (MeterReading_ID, Meter_ID, VersionNr, MeterQuantity, ReadingTime, Consumption, CREATED_USER)"
                                + " Values (?, ?, ?, ?, ?, ?, ?)";
                        await conn.ExecuteAsync(sSql,
                                                iNextID,
                                                iMeter_ID,
                                                iVersionNr,
                                                r.MeterQuantity,
                                                r.ReadingTime,
                                                dblConsumption,
                                                "");
                        iNextID += 1;
                        iRet += 1;
                    }
                }
                conn = null;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                // Any exception reports 0, including one raised after some rows were already
                // inserted.
                iRet = 0;
            }
            return iRet;
        }

        /// <summary>
        /// Counts live readings across all meters except the one with Meter_Id 4. Returns 0 when
        /// the query fails.
        /// </summary>
        public async Task<int> GetTrialCounter()
        {
            var iTrialCounter = 0;
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = "SELECT Count(*) FROM MeterReading_T WHERE Meter_Id <> 4 AND DELETION_TIME Is Null";
                iTrialCounter = await conn.ExecuteScalarAsync<int>(sSql);
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                iTrialCounter = 0;
            }
            return iTrialCounter;
        }

        /// <summary>
        /// Returns the highest id among live groups, or 0 when there are none or the query fails.
        /// AddMeterGroupAsync instead takes its next id over all rows, flagged ones included.
        /// </summary>
        public async Task<int> GetMaxGroup_ID()
        {
            var iRet = 0;
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = "SELECT IfNull(Max(Group_ID), 0) FROM MeterGroup_T WHERE DELETION_TIME Is Null";
                iRet = await conn.ExecuteScalarAsync<int>(sSql);
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                iRet = 0;
            }
            return iRet;
        }

        /// <summary>
        /// Takes the latest creation, update or deletion time across the group, meter, reading and
        /// version tables. Each query substitutes '1900-01-01' for an empty column, so with no
        /// timestamps at all the result is 1900-01-01 rather than the year-1 start value. A value
        /// replaces the running result only when it is later. On an exception, the latest value
        /// found so far is returned.
        /// </summary>
        public async Task<DateTime> GetLastUpdateTime()
        {
            DateTime dUpdateTime;
            DateTime dRetUpdateTime = new System.DateTime();
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);

                string sSql = "SELECT IfNull(Max(CREATED_TIME), '1900-01-01') FROM MeterGroup_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;
                sSql = "SELECT IfNull(Max(UPDATED_Time), '1900-01-01') FROM MeterGroup_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;
                sSql = "SELECT IfNull(Max(DELETION_TIME), '1900-01-01') FROM MeterGroup_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;

                sSql = "SELECT IfNull(Max(CREATED_TIME), '1900-01-01') FROM MeterMaster_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;
                sSql = "SELECT IfNull(Max(UPDATED_Time), '1900-01-01') FROM MeterMaster_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;
                sSql = "SELECT IfNull(Max(DELETION_TIME), '1900-01-01') FROM MeterMaster_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;

                sSql = "SELECT IfNull(Max(CREATED_TIME), '1900-01-01') FROM MeterReading_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;
                sSql = "SELECT IfNull(Max(UPDATED_Time), '1900-01-01') FROM MeterReading_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;
                sSql = "SELECT IfNull(Max(DELETION_TIME), '1900-01-01') FROM MeterReading_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;

                sSql = "SELECT IfNull(Max(CREATED_TIME), '1900-01-01') FROM MeterVersion_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;
                sSql = "SELECT IfNull(Max(UPDATED_Time), '1900-01-01') FROM MeterVersion_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;
                sSql = "SELECT IfNull(Max(DELETION_TIME), '1900-01-01') FROM MeterVersion_T";
                dUpdateTime = await conn.ExecuteScalarAsync<DateTime>(sSql);
                if (dUpdateTime > dRetUpdateTime) dRetUpdateTime = dUpdateTime;

                conn = null;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
            }
            return dRetUpdateTime;
        }

        /// <summary>
        /// Searches the whole tree depth-first and returns the first topic with both the given ID
        /// and the given IsGroup flag, or null. The flag is part of the match because meter and
        /// group ids are numbered in separate tables, so meter 3 and group 3 can both exist.
        /// </summary>
        public Topic GetTopicById(int iId, bool bIsGroup)
        {
            try
            {
                foreach (Topic t in Topics)
                {
                    if (t.ID == iId && t.IsGroup == bIsGroup)
                    {
                        return t;
                    }
                    if (t.IsGroup)
                    {
                        Topic tRet = GetTopicById(t, iId, bIsGroup);
                        if (tRet != null)
                        {
                            return tRet;
                        }
                    }
                }
                return null; // not found
            }
            catch
            {
                return null; // not found
            }
        }

        /// <summary>
        /// Recursive step for GetTopicById. It searches only below tParent, descends into every
        /// child group, and returns null when nothing matches or an exception occurs.
        /// </summary>
        public Topic GetTopicById(Topic tParent, int iId, bool bIsGroup)
        {
            try
            {
                foreach (Topic t in tParent.ChildTopics)
                {
                    if (t.ID == iId && t.IsGroup == bIsGroup)
                    {
                        return t;
                    }
                    if (t.IsGroup)
                    {
                        Topic tRet = GetTopicById(t, iId, bIsGroup);
                        if (tRet != null)
                        {
                            return tRet;
                        }
                    }
                }
                return null; // not found
            }
            catch
            {
                return null; // not found
            }
        }

        /// <summary>
        /// Reads a live relation by id with all eight meter ids and returns the first row. When no
        /// row matches or the query fails, a new RelationItemViewModel is returned instead of null.
        /// </summary>
        public async Task<RelationItemViewModel> LoadMeterRelationAsync(Int32 iRelation_Id)
        {
            var vm = new RelationItemViewModel();
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = "SELECT Relation_Id, Title, IfNull(Description, '') AS Description, IfNull(ImagePath, '') AS ImagePath"
                    + ", Meter1_Id, Meter2_Id, Meter1b_Id, Meter2b_Id, Meter1c_Id, Meter2c_Id, Meter1d_Id, Meter2d_Id"
                    + " FROM MeterRelation_T"
                    + " Where Relation_Id = " + iRelation_Id.ToString() + " And DELETION_TIME is Null";
                var items = await conn.QueryAsync<RelationItemViewModel>(sSql);
                if (items.Count > 0)
                {
                    foreach (var item in items)    // always one row
                    {
                        vm = item;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
            }
            return vm;
        }

        public async Task<Int32> AddMeterGroupAsync(string sTitle, string sDescription, int iRelatedGroup_ID, string sImagePath)
        {
            var iNextID = 0;
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);

                string sSql = "SELECT IfNull(Max(Group_ID), 0) + 1 from MeterGroup_T";
                iNextID = await conn.ExecuteScalarAsync<int>(sSql);

                if (string.IsNullOrEmpty(sImagePath)) {
                    sImagePath = VELROREN.Data.MainDataSource.DefaultGroupImagePath;
                }
                else {
                    sImagePath = "ms-appdata:///local/" + System.IO.Path.GetFileName(sImagePath);
                }
                sSql = "INSERT INTO MeterGroup_T "
                        + " (Group_ID, Title, Description, RelatedGroup_ID, ImagePath, CREATED_USER)"
                        + " Values (?, ?, ?, ?, ?, ?)";
                await conn.ExecuteAsync(sSql,
                                        iNextID,
                                        sTitle,
                                        sDescription,
                                        iRelatedGroup_ID,
                                        sImagePath,
                                        "");
                conn = null;

                await LoadData();
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                iNextID = 0;
            }
            return iNextID;
        }

        /// <summary>
        /// Inserts the meter, then its first version numbered 1 with the start quantity, install
        /// time and meter number. Id allocation and image path handling follow AddMeterGroupAsync.
        /// Every view is reloaded afterwards. Returns the new Meter_Id, or 0 if any step throws.
        /// </summary>
        public async Task<Int32> AddMeterMasterAsync(string sTitle, string sCategory, string sDescription, string sImagePath, int iGroup_ID
                                                    , double dblStartQuantity, DateTime dInstallTime, string sMeterNr, int iCountDesc)
        {
            var iNextID = 0;
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);

                string sSql = "SELECT IfNull(Max(Meter_Id), 0) + 1 from MeterMaster_T";
                iNextID = await conn.ExecuteScalarAsync<int>(sSql);

                if (string.IsNullOrEmpty(sImagePath))
                {
                    sImagePath = VELROREN.Data.MainDataSource.DefaultImagePath;
                }
                else
                {
                    sImagePath = "ms-appdata:///local/" + System.IO.Path.GetFileName(sImagePath);
                }
                sSql = "INSERT INTO MeterMaster_T "
                        + " (Meter_Id, Title, Category, Description, ImagePath, Group_ID, CountDesc, CREATED_USER)"
                        + " Values (?, ?, ?, ?, ?, ?, ?, ?)";
                await conn.ExecuteAsync(sSql,
                                        iNextID,
                                        sTitle,
                                        sCategory,
                                        sDescription,
                                        sImagePath,
                                        iGroup_ID,
                                        iCountDesc,
                                        "");

                sSql = "INSERT INTO MeterVersion_T "
                        + " (Meter_Id, VersionNr, StartQuantity, InstallTime, MeterNr, CREATED_USER)"
                        + " Values (?, ?, ?, ?, ?, ?)";
                await conn.ExecuteAsync(sSql,
                                        iNextID,
                                        1,
                                        dblStartQuantity,
                                        dInstallTime,
                                        sMeterNr,
                                        "");
                conn = null;

                await LoadData();
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                iNextID = 0;
            }
            return iNextID;
        }

        /// <summary>
        /// Appends the next version number for one meter, one above its highest, flagged versions
        /// included; a meter with no versions gets 1. No view is reloaded. Returns the new number,
        /// or 0 on failure.
        /// </summary>
        public async Task<Int32> AddMeterVersionAsync(int iMeter_Id, string sMeterNr, double dblStartQuantity, DateTime dInstallTime)
        {
            var iNextVersionNr = 0;
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);

                string sSql = "SELECT IfNull(Max(VersionNr), 0) + 1 FROM MeterVersion_T WHERE Meter_Id = " + iMeter_Id.ToString();
                iNextVersionNr = await conn.ExecuteScalarAsync<int>(sSql);

                sSql = "INSERT INTO MeterVersion_T "
                        + " (Meter_ID, VersionNr, MeterNr, StartQuantity, InstallTime, CREATED_USER)"
                        + " Values (?, ?, ?, ?, ?, ?)";
                await conn.ExecuteAsync(sSql,
                                        iMeter_Id,
                                        iNextVersionNr,
                                        sMeterNr,
                                        dblStartQuantity,
                                        dInstallTime,
                                        "");
                conn = null;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                iNextVersionNr = 0;
            }
            return iNextVersionNr;
        }

        /// <summary>
        /// Stores a reading with the consumption the caller computed. When iNextMeterReading_ID is
        /// not 0, it then recomputes that following reading's consumption against the new quantity.
        /// For example, inserting 150 between readings of 120 and 180 needs dblConsumption 30 from
        /// the caller, and the 180 reading is updated to 30. Returns the new reading id, or 0 on
        /// failure.
        /// </summary>
        public async Task<Int32> AddMeterReadingAsync(int iMeter_ID, int iVersionNr, double dblMeterQuantity, DateTime dReadingTime, double dblConsumption, int iNextMeterReading_ID, int iCountDesc)
        {
            var iNextID = 0;
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);

                string sSql = "SELECT IfNull(Max(MeterReading_ID), 0) + 1 from MeterReading_T";
                iNextID = await conn.ExecuteScalarAsync<int>(sSql);

                sSql = "INSERT INTO MeterReading_T "
                        + " (MeterReading_ID, Meter_ID, VersionNr, MeterQuantity, ReadingTime, Consumption, CREATED_USER)"
                        + " Values (?, ?, ?, ?, ?, ?, ?)";
                await conn.ExecuteAsync(sSql,
                                        iNextID,
                                        iMeter_ID,
                                        iVersionNr,
                                        dblMeterQuantity,
                                        dReadingTime,
                                        dblConsumption,
                                        "");
                if (iNextMeterReading_ID != 0)
                {
                    sSql = "UPDATE MeterReading_T " + " SET Consumption = MeterQuantity - ? "
                        + " WHERE MeterReading_ID = " + iNextMeterReading_ID.ToString();
                    await conn.ExecuteAsync(sSql, dblMeterQuantity);
                }
                conn = null;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                iNextID = 0;
            }
            return iNextID;
        }

        /// <summary>
        /// Inserts a relation with up to eight meter ids. An empty image falls back to the meter
        /// default image, the same default LoadData uses for relations. Only the Relations view is
        /// reloaded.
        /// </summary>
        public async Task<Int32> AddMeterRelationAsync(string sTitle, string sDescription, 
             int iMeter1_Id,int iMeter2_Id, int iMeter1b_Id, int iMeter2b_Id, int iMeter1c_Id, int iMeter2c_Id, int iMeter1d_Id, int iMeter2d_Id, string sImagePath)
        {
            var iNextID = 0;
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);

                string sSql = "SELECT IfNull(Max(Relation_Id), 0) + 1 from MeterRelation_T";
                iNextID = await conn.ExecuteScalarAsync<int>(sSql);

                if (string.IsNullOrEmpty(sImagePath))
                {
                    sImagePath = VELROREN.Data.MainDataSource.DefaultImagePath;
                }
                else
                {
                    sImagePath = "ms-appdata:///local/" + System.IO.Path.GetFileName(sImagePath);
                }
                sSql = "INSERT INTO MeterRelation_T "
                        + " (Relation_Id, Title, Description, Meter1_Id, Meter2_Id, Meter1b_Id, Meter2b_Id, Meter1c_Id, Meter2c_Id, Meter1d_Id, Meter2d_Id, ImagePath, CREATED_USER)"
                        + " Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
                await conn.ExecuteAsync(sSql,
                                        iNextID,
                                        sTitle,
                                        sDescription,
                                        iMeter1_Id, iMeter2_Id, iMeter1b_Id, iMeter2b_Id, iMeter1c_Id, iMeter2c_Id, iMeter1d_Id, iMeter2d_Id,
                                        sImagePath,
                                        "");
                conn = null;
                await LoadData(MainViewModel.eViews.Relations);
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                iNextID = 0;
            }
            return iNextID;
        }

        /// <summary>
        /// Stores file bytes under a file name, inserting when the name is new and overwriting the
        /// bytes otherwise. A null or empty name writes nothing and still returns true; false means
        /// an exception occurred.
        /// </summary>
        public async Task<bool> AddFileAsync(string sFilename, byte[] Filedata)
        {
            var bRet = false;
            try
            {
                if (!string.IsNullOrEmpty(sFilename))
                {
                    var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                    string sSql = "SELECT Count(*) from File_SYS_T Where Filename = ?";
                    if (await conn.ExecuteScalarAsync<int>(sSql, sFilename) == 0)
                    {
                        sSql = "INSERT INTO File_SYS_T "
                                + " (Filename, Filedata)"
                                + " Values (?, ?)";
                        await conn.ExecuteAsync(sSql,
                                                sFilename,
                                                Filedata);
                    }
                    else
                    {
                        sSql = "UPDATE File_SYS_T "
                                + " Set Filedata = ? "
                                + " Where Filename = ?";
                        await conn.ExecuteAsync(sSql,
                                                Filedata,
                                                sFilename);
                    }
                    conn = null;
                }
                bRet = true;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Writes the new group values, then decides how much of the view to refresh. The old
        /// parent id is read before the update so a change of parent can be detected; such a change
        /// moves the group within the tree and forces a full reload. Otherwise the matching Groups
        /// entry is edited in place. If its title or image differs, the loop stops before touching
        /// the entry and a full reload follows, since the tree sorts by title and shows the image.
        /// Returns true whenever the database update succeeded, even if the in-memory step failed.
        /// </summary>
        public async Task<bool> UpdateMeterGroupAsync(int iGroup_ID, int iRelatedGroup_ID, string sTitle, string sDescription, string sImagePath)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;
                var iOldRelatedGroup_ID = 0;
                if (string.IsNullOrEmpty(sImagePath))
                {
                    sImagePath = VELROREN.Data.MainDataSource.DefaultGroupImagePath;
                }
                else
                {
                    sImagePath = "ms-appdata:///local/" + System.IO.Path.GetFileName(sImagePath);
                }

                sSql = "SELECT IfNull(RelatedGroup_ID, 0) FROM MeterGroup_T WHERE Group_ID = " + iGroup_ID.ToString();
                iOldRelatedGroup_ID = await conn.ExecuteScalarAsync<int>(sSql);

                sSql = "UPDATE MeterGroup_T " + " SET Title = ? "
                                        + " , Description = ? "
                                        + " , RelatedGroup_ID = ?"
                                        + " , ImagePath = ? "
                                        + " , UPDATED_USER = ? "
                                        + " , UPDATED_Time = CURRENT_TIMESTAMP"
                                        + " WHERE Group_ID = " + iGroup_ID.ToString();
                await conn.ExecuteAsync(sSql,
                                        sTitle,
                                        sDescription,
                                        iRelatedGroup_ID,
                                        sImagePath,
                                        "");
                if (iRelatedGroup_ID != iOldRelatedGroup_ID)
                {
                    await LoadData();
                    return true;    // reload treeview
                }

                // update collection item
                try
                {
                    var bTitleOrImageChanged = false;
                    foreach (VELROREN.ViewModels.ItemViewModel item in Groups)
                    {
                        if (item.UniqueId == iGroup_ID.ToString())
                        {
                            if (item.Title != sTitle)
                            {
                                bTitleOrImageChanged = true;
                                break;
                            }
                            if (item.ImagePath != sImagePath)
                            {
                                bTitleOrImageChanged = true;
                                break;
                            }
                            item.Title = sTitle;
                            item.Subtitle = sTitle;
                            item.Description = sDescription;
                            item.Content = iRelatedGroup_ID.ToString();
                            item.ImagePath = sImagePath;
                            break;
                        }
                    }
                    if (bTitleOrImageChanged)
                    {
                        await LoadData();   // update Group and Topic arrays for tree
                    }
                }
                catch { }
                return true;    // update treeview with search if exists
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Moves a group under another parent, or to the top level with 0, and updates its Groups
        /// entry. It then rebuilds only Topics and TopicsFlat. That rebuild reads the Content value
        /// set just before it, since LoadData(Topics) does not requery groups.
        /// </summary>
        public async Task<bool> UpdateMeterGroupRelatedGroupAsync(int iGroup_ID, int iRelatedGroup_ID)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;

                sSql = "UPDATE MeterGroup_T " + " SET RelatedGroup_ID = ?"
                                        + " , UPDATED_USER = ? "
                                        + " , UPDATED_Time = CURRENT_TIMESTAMP"
                                        + " WHERE Group_ID = " + iGroup_ID.ToString();
                await conn.ExecuteAsync(sSql,
                                        iRelatedGroup_ID,
                                        "");

                // update collection item
                try
                {
                    foreach (VELROREN.ViewModels.ItemViewModel item in Groups)
                    {
                        if (item.UniqueId == iGroup_ID.ToString())
                        {
                            item.Content = iRelatedGroup_ID.ToString();
                            break;
                        }
                    }
                    await LoadData(eViews.Topics);  // update Topic arrays for tree
                }
                catch { }
                return true;    // update treeview with search if exists
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Follows the same refresh rule as UpdateMeterGroupAsync. A new group id triggers a full
        /// reload. A changed title or image stops the loop before the Items entry is touched and
        /// also triggers a full reload. Otherwise the entry is edited in place. A changed category
        /// rebuilds Categories from the database, which already holds the new value because the
        /// update ran first; Items.Count serves as the meter total for the synthetic entries.
        /// </summary>
        public async Task<bool> UpdateMeterMasterAsync(int iMeter_Id, string sTitle, string sCategory, string sDescription, string sImagePath, int iGroup_ID, int iCountDesc)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;

                var iOldGroup_ID = 0;
                if (string.IsNullOrEmpty(sImagePath))
                {
                    sImagePath = VELROREN.Data.MainDataSource.DefaultImagePath;
                }
                else
                {
                    sImagePath = "ms-appdata:///local/" + System.IO.Path.GetFileName(sImagePath);
                }

                sSql = "SELECT IfNull(Group_ID, 0) FROM MeterMaster_T WHERE Meter_Id = " + iMeter_Id.ToString();
                iOldGroup_ID = await conn.ExecuteScalarAsync<int>(sSql);

                sSql = "UPDATE MeterMaster_T " + " SET Title = ? "
                                        + " , Category = ? "
                                        + " , Description = ? "
                                        + " , ImagePath = ? "
                                        + " , Group_ID = ?"
                                        + " , CountDesc = ?"
                                        + " , UPDATED_USER = ? "
                                        + " , UPDATED_Time = CURRENT_TIMESTAMP"
                                        + " WHERE Meter_Id = " + iMeter_Id.ToString();
                await conn.ExecuteAsync(sSql,
                                        sTitle,
                                        sCategory,
                                        sDescription,
                                        sImagePath,
                                        iGroup_ID,
                                        iCountDesc,
                                        "");

                if (iGroup_ID != iOldGroup_ID)
                {
                    await LoadData();
                    return true;    // reload treeview
                }

                // update collection item
                try
                {
                    var bTitleOrImageChanged = false;
                    foreach (VELROREN.ViewModels.ItemViewModel collItem in Items)
                    {
                        if (collItem.UniqueId == iMeter_Id.ToString())
                        {
                            if (collItem.Title != sTitle)
                            {
                                bTitleOrImageChanged = true;
                                break;
                            }
                            if (collItem.ImagePath != sImagePath)
                            {
                                bTitleOrImageChanged = true;
                                break;
                            }
                            if (collItem.Subtitle != sCategory)   // category changed
                            {   // reload category collection
                                await LoadCategories(conn, Items.Count);
                            }
                            collItem.Title = sTitle;
                            collItem.Subtitle = sCategory;
                            collItem.Description = sDescription;
                            collItem.ImagePath = sImagePath;
                            collItem.Content = iGroup_ID.ToString();
                            break;
                        }
                    }
                    if (bTitleOrImageChanged)
                    {
                        await LoadData();   // update Items and Topic arrays for tree / search if exists
                    }
                }
                catch { }

                return true;    // update treeview with search if exists
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Moves a meter to another group, or to the top level with 0, in the database and in
        /// Items, then tries to move its tree node in place. TopicMoveItem touches Topics only. If
        /// it cannot find the node or the target group, Topics and TopicsFlat are rebuilt from the
        /// in-memory lists instead.
        /// </summary>
        public async Task<bool> UpdateMeterMasterRelatedGroupAsync(int iMeter_Id, int iGroup_ID)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;

                sSql = "UPDATE MeterMaster_T " + " SET Group_ID = ?"
                                        + " , UPDATED_USER = ? "
                                        + " , UPDATED_Time = CURRENT_TIMESTAMP"
                                        + " WHERE Meter_Id = " + iMeter_Id.ToString();
                await conn.ExecuteAsync(sSql,
                                        iGroup_ID,
                                        "");

                // update collection item
                try
                {
                    foreach (VELROREN.ViewModels.ItemViewModel collItem in Items)
                    {
                        if (collItem.UniqueId == iMeter_Id.ToString())
                        {
                            collItem.Content = iGroup_ID.ToString();
                            break;
                        }
                    }
                    if (!TopicMoveItem(iMeter_Id, iGroup_ID, false))
                        await LoadData(eViews.Topics);  // update Topic arrays for tree if not exists
                }
                catch { }

                return true;    // update treeview with search if exists
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the old start quantity before overwriting it. When the value changes, only the
        /// earliest live reading of that version is recomputed, because only its consumption is
        /// measured from the start quantity. For example, raising the start from 100 to 110 with a
        /// first reading of 130 changes that reading's consumption from 30 to 20.
        /// </summary>
        public async Task<bool> UpdateMeterVersionAsync(int iMeter_ID, int iVersionNr, string sMeterNr, double dblStartQuantity, DateTime dInstallTime)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;
                var dblLastQuantity = 0d;

                sSql = "SELECT Max(StartQuantity) FROM MeterVersion_T WHERE Meter_Id = " + iMeter_ID.ToString() + " AND VersionNr = " + iVersionNr.ToString();
                dblLastQuantity = await conn.ExecuteScalarAsync<double>(sSql);

                sSql = "UPDATE MeterVersion_T " + " SET MeterNr = ? "
                        + " , StartQuantity = ? "
                        + " , InstallTime = ?"
                        + " , UPDATED_USER = ? "
                        + " , UPDATED_Time = CURRENT_TIMESTAMP"
                        + " WHERE Meter_Id = " + iMeter_ID.ToString() + " AND VersionNr = " + iVersionNr.ToString();
                await conn.ExecuteAsync(sSql,
                                        sMeterNr,
                                        dblStartQuantity,
                                        dInstallTime,
                                        "");

                if (dblStartQuantity != dblLastQuantity)
                { 
                    sSql = "SELECT MeterReading_Id, Meter_Id, VersionNr, MeterQuantity, ReadingTime, ifNull (Consumption, 0) AS Consumption, CREATED_TIME FROM MeterReading_T WHERE Meter_ID = " + iMeter_ID.ToString() + " AND VersionNr = " + iVersionNr.ToString() + " AND DELETION_TIME Is Null ORDER BY ReadingTime";
                    var readings = await conn.QueryAsync<ReadingItemViewModel>(sSql);
                    if (readings.Count > 0)
                    {
                        var reading = readings[0];
                        sSql = "UPDATE MeterReading_T " + " SET Consumption = MeterQuantity - ? "
                                + " WHERE MeterReading_ID = " + reading.MeterReading_Id.ToString();
                        await conn.ExecuteAsync(sSql, dblStartQuantity);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// After saving the new values, recomputes the consumption of every live reading of the
        /// given meter version in time order, starting from the version's start quantity. A reading
        /// whose time moved is therefore measured against its new neighbour. With start 100 and
        /// readings of 120 and 150, the stored consumptions become 20 and 30. Only the version
        /// named by iVersionNr is recomputed.
        /// </summary>
        public async Task<bool> UpdateMeterReadingAsync(int iMeterReading_ID, int iMeter_ID, int iVersionNr, double dblMeterQuantity, DateTime dReadingTime, int iCountDesc)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;
                var dblLastQuantity = 0d;

                sSql = "UPDATE MeterReading_T " + " SET VersionNr = ? "
                        + " , MeterQuantity = ? "
                        + " , ReadingTime = ?"
                        + " , UPDATED_USER = ? "
                        + " , UPDATED_Time = CURRENT_TIMESTAMP"
                        + " WHERE MeterReading_ID = " + iMeterReading_ID.ToString();
                await conn.ExecuteAsync(sSql,
                                        iVersionNr,
                                        dblMeterQuantity,
                                        dReadingTime,
                                        "");

                sSql = "SELECT Max(StartQuantity) FROM MeterVersion_T WHERE Meter_Id = " + iMeter_ID.ToString() + " AND VersionNr = " + iVersionNr.ToString();
                dblLastQuantity = await conn.ExecuteScalarAsync<double>(sSql);

                sSql = "SELECT MeterReading_Id, Meter_Id, VersionNr, MeterQuantity, ReadingTime, ifNull (Consumption, 0) AS Consumption, CREATED_TIME FROM MeterReading_T WHERE Meter_ID = " + iMeter_ID.ToString() + " AND VersionNr = " + iVersionNr.ToString() + " AND DELETION_TIME Is Null ORDER BY ReadingTime";
                var readings = await conn.QueryAsync<ReadingItemViewModel>(sSql);
                if (readings.Count > 0)
                {
                    foreach (ReadingItemViewModel reading in readings)
                    {
                        sSql = "UPDATE MeterReading_T " + " SET Consumption = MeterQuantity - ? "
                                + " WHERE MeterReading_ID = " + reading.MeterReading_Id.ToString();
                        await conn.ExecuteAsync(sSql, dblLastQuantity);
                        dblLastQuantity = reading.MeterQuantity;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Overwrites every relation field, storing sImagePath exactly as passed, and reloads only
        /// Relations.
        /// </summary>
        public async Task<bool> UpdateMeterRelationAsync(int iRelation_Id, string sTitle, string sDescription
             , int iMeter1_Id, int iMeter2_Id, int iMeter1b_Id, int iMeter2b_Id, int iMeter1c_Id, int iMeter2c_Id, int iMeter1d_Id, int iMeter2d_Id
             , string sImagePath)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);

                string sSql = "UPDATE MeterRelation_T " 
                    + " SET Title = ? , Description = ? , ImagePath = ? " 
                    + " , Meter1_Id = ? , Meter2_Id = ? , Meter1b_Id = ? , Meter2b_Id = ? , Meter1c_Id = ? , Meter2c_Id = ? , Meter1d_Id = ? , Meter2d_Id = ?"
                    + " , UPDATED_USER = ? , UPDATED_Time = CURRENT_TIMESTAMP";
                sSql += " WHERE Relation_Id = " + iRelation_Id.ToString();
                await conn.ExecuteAsync(sSql,
                    sTitle, sDescription, sImagePath,
                    iMeter1_Id, iMeter2_Id, iMeter1b_Id, iMeter2b_Id, iMeter1c_Id, iMeter2c_Id, iMeter1d_Id, iMeter2d_Id,
                    "");
                await LoadData(MainViewModel.eViews.Relations);
                return true;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Detaches first: meters in the group and its child groups get NULL, which LoadData reads
        /// as 0, so they appear at the top level. The group row is then flagged as deleted rather
        /// than removed, and all views reload.
        /// </summary>
        public async Task<bool> DeleteMeterGroupAsync(VELROREN.ViewModels.ItemViewModel item)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;

                sSql = "UPDATE MeterMaster_T SET Group_ID = NULL "
                            + " WHERE Group_ID = ?";
                await conn.ExecuteAsync(sSql, item.UniqueId);

                sSql = "UPDATE MeterGroup_T SET RelatedGroup_ID = NULL "
                            + " WHERE RelatedGroup_ID = ?";
                await conn.ExecuteAsync(sSql, item.UniqueId);

                sSql = "UPDATE MeterGroup_T SET DELETION_TIME = CURRENT_TIMESTAMP" 
                            + " WHERE Group_ID = ?";
                await conn.ExecuteAsync(sSql, item.UniqueId);

                await LoadData();
                return true;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Flags the meter, its versions and its readings as deleted. It then removes the meter
        /// from Items, from the Topics tree and from TopicsFlat without reloading. Categories keeps
        /// its counts until the next load.
        /// </summary>
        public async Task<bool> DeleteMeterMasterAsync(MeterItemViewModel item)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;

                sSql = "UPDATE MeterMaster_T SET DELETION_TIME = CURRENT_TIMESTAMP" 
                            + " WHERE Meter_Id = ?";
                await conn.ExecuteAsync(sSql, item.UniqueId);
                try     // in case of older DB version
                {
                    sSql = "UPDATE MeterVersion_T SET DELETION_TIME = CURRENT_TIMESTAMP" 
                                + " WHERE Meter_Id = ?";
                    await conn.ExecuteAsync(sSql, item.UniqueId);
                }
                catch { }
                try     // in case of older DB version
                {
                    sSql = "UPDATE MeterReading_T SET DELETION_TIME = CURRENT_TIMESTAMP" 
                                + " WHERE Meter_Id = ?";
                    await conn.ExecuteAsync(sSql, item.UniqueId);
                }
                catch { }
                try // remove from visible items in treeview
                {
                    // Each of these loops removes at most one entry and breaks right after Remove,
                    // because continuing to enumerate a collection changed inside foreach would
                    // throw.
                    foreach (VELROREN.ViewModels.ItemViewModel tItem in Items)
                    {
                        if (tItem.UniqueId == item.UniqueId){
                            Items.Remove(tItem);
                            break;
                        }
                    }
                    // Top-level groups are searched recursively for the meter, while a top-level
                    // entry that is not a group is compared directly.
                    foreach (Topic tItem in Topics)
                    {
                        if (tItem.IsGroup)
                        {
                            if (TopicRemoveItem(tItem, Convert.ToInt32(item.UniqueId), false))
                                break;
                        }
                        else
                        {
                            if (tItem.ID == Convert.ToInt32(item.UniqueId))
                            {
                                Topics.Remove(tItem);
                                break;
                            }
                        }
                    }
                    foreach (TopicFlat tItem in TopicsFlat)
                    {
                        if (!tItem.IsGroup && tItem.ID == Convert.ToInt32(item.UniqueId))
                        {
                            TopicsFlat.Remove(tItem);
                            break;
                        }
                    }
                }
                catch { }
                return true;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// SetDeleteTimeForDetailData decides whether the version row is flagged or deleted. The
        /// version's readings are always flagged here, never deleted.
        /// </summary>
        public async Task<bool> DeleteMeterVersionAsync(int iMeter_Id, int iVersionNr)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;

                if (this.SetDeleteTimeForDetailData) 
                { 
                    sSql = "UPDATE MeterVersion_T SET DELETION_TIME = CURRENT_TIMESTAMP" 
                           + " WHERE VersionNr = " + iVersionNr.ToString() + " AND Meter_Id = " + iMeter_Id.ToString();
                    await conn.ExecuteAsync(sSql);
                }
                else
                {
                    sSql = "DELETE FROM MeterVersion_T "
                           + " WHERE VersionNr = " + iVersionNr.ToString() + " AND Meter_Id = " + iMeter_Id.ToString();
                    await conn.ExecuteAsync(sSql);
                }
                try     // in case of older DB version
                {
                    sSql = "UPDATE MeterReading_T SET DELETION_TIME = CURRENT_TIMESTAMP" 
                                + " WHERE VersionNr = " + iVersionNr.ToString() + " AND Meter_Id = " + iMeter_Id.ToString();
                    await conn.ExecuteAsync(sSql);
                }
                catch { }

                return true;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// After removing the reading, recomputes the following reading against the previous
        /// quantity the caller passes. With readings 120, 150 and 180, deleting 150 means passing
        /// the 180 reading's id and 120, which gives it consumption 60. Pass 0 as the next id when
        /// the deleted reading was the last one.
        /// </summary>
        public async Task<bool> DeleteMeterReadingAsync(int iMeterReading_Id, int iNextMeterReading_ID, double dblPreviousMeterQuantity)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;

                if (this.SetDeleteTimeForDetailData)
                {
                    sSql = "UPDATE MeterReading_T SET DELETION_TIME = CURRENT_TIMESTAMP" 
                           + " WHERE MeterReading_Id = " + iMeterReading_Id.ToString();
                    await conn.ExecuteAsync(sSql);
                }
                else 
                { 
                    sSql = "DELETE FROM MeterReading_T "
                           + " WHERE MeterReading_Id = " + iMeterReading_Id.ToString();
                    await conn.ExecuteAsync(sSql);
                }

                if (iNextMeterReading_ID != 0)
                {
                    sSql = "UPDATE MeterReading_T "
                           + " SET Consumption = MeterQuantity - ? "
                           + " WHERE MeterReading_ID = " + iNextMeterReading_ID.ToString();
                    await conn.ExecuteAsync(sSql, dblPreviousMeterQuantity);
                }
                return true;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Flags the relation as deleted and reloads only Relations.
        /// </summary>
        public async Task<bool> DeleteMeterRelationAsync(int iRelation_Id)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;

                sSql = "UPDATE MeterRelation_T SET DELETION_TIME = CURRENT_TIMESTAMP" 
                       + " WHERE Relation_Id = " + iRelation_Id.ToString();
                await conn.ExecuteAsync(sSql);

                await LoadData(MainViewModel.eViews.Relations);
                return true;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        public async Task<bool> DeleteFileAsync(string sFilename)
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;

                sSql = "DELETE FROM File_SYS_T "
                       + " WHERE Filename = ?";
                // callers pass the full local path; File_SYS_T holds bare file names
                await conn.ExecuteAsync(sSql, System.IO.Path.GetFileName(sFilename));
                return true;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Purges soft-deleted data. Images of flagged meters are handled first, while their rows
        /// still exist. Each such file is deleted from File_SYS_T only when no live meter, group or
        /// relation still refers to it, comparing file names after stripping the ms-appdata prefix.
        /// Flagged readings, versions, meters and groups are deleted afterwards.
        /// </summary>
        public async Task<bool> DeleteAllFlaggedRecords()
        {
            try
            {
                var conn = new SQLite.SQLiteAsyncConnection(VELROREN.Data.MainDataSource.DBFile, false);
                string sSql = null;

                // delete records with images
                sSql = "SELECT Meter_Id AS UniqueId, Title,  '' AS Subtitle, '' AS Description, '' AS Content, ImagePath FROM MeterMaster_T WHERE NOT DELETION_TIME Is Null AND NOT ImagePath Is Null";
                var items = await conn.QueryAsync<VELROREN.ViewModels.ItemViewModel>(sSql);
                foreach (VELROREN.ViewModels.ItemViewModel o in items)
                {
                    // An image that a live meter, group or relation still shows stays stored.
                    sSql = "SELECT Count(*) FROM (SELECT IfNull(ImagePath, ?) AS ImagePath FROM MeterMaster_T WHERE DELETION_TIME Is Null UNION ALL SELECT IfNull(ImagePath, ?) FROM MeterGroup_T WHERE DELETION_TIME Is Null UNION ALL SELECT IfNull(ImagePath, ?) FROM MeterRelation_T WHERE DELETION_TIME Is Null) WHERE Replace(ImagePath, 'ms-appdata:///local/', '') = ?";
                    // NULL paths in live rows count as the default image names. A flagged meter
                    // whose file is a default image therefore keeps that file while any live row
                    // uses the default.
                    if (!String.IsNullOrEmpty(o.ImagePath) && await conn.ExecuteScalarAsync<int>(sSql, VELROREN.Data.MainDataSource.DefaultImagePath, VELROREN.Data.MainDataSource.DefaultGroupImagePath, VELROREN.Data.MainDataSource.DefaultImagePath, o.ImagePath.Replace("ms-appdata:///local/", "")) == 0)
                    {
                        sSql = "DELETE FROM File_SYS_T WHERE Filename = ?";
                        await conn.ExecuteAsync(sSql, o.ImagePath.Replace("ms-appdata:///local/", ""));
                    }
                }

                sSql = "DELETE FROM MeterReading_T  WHERE NOT DELETION_TIME Is Null";
                await conn.ExecuteAsync(sSql);
                sSql = "DELETE FROM MeterVersion_T  WHERE NOT DELETION_TIME Is Null";
                await conn.ExecuteAsync(sSql);
                sSql = "DELETE FROM MeterMaster_T   WHERE NOT DELETION_TIME Is Null";
                await conn.ExecuteAsync(sSql);
                sSql = "DELETE FROM MeterGroup_T    WHERE NOT DELETION_TIME Is Null";
                await conn.ExecuteAsync(sSql);
                return true;
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true when a group with id iID lies anywhere below tParent. Only groups are
        /// compared, so iID is always taken as a group id. Exceptions yield false.
        /// </summary>
        public bool TopicCheckIfSubItem(Topic tParent, int iID)
        {
            try
            {
                foreach (Topic t in tParent.ChildTopics)
                {
                    // check if item is sub item of new parent, nothin to do
                    if (t.IsGroup)
                    {
                        if (t.ID == iID)
                        {
                            return true;
                        }
                        if (TopicCheckIfSubItem(t, iID))
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Orders by the text of IsGroup followed by the title, so entries whose IsGroup is false
        /// come before groups and each kind is sorted by title; "FalseBoiler" sorts before
        /// "TrueAttic". ObservableCollection has no in-place sort, so the sorted copy is re-added
        /// after Clear.
        /// </summary>
        public void TopicSortItems(ObservableCollection<Topic> coll)
        {
            try
            {
                var newColl = coll.OrderBy(Topic => Topic.IsGroup.ToString() + Topic.Title).ToList();
                coll.Clear();
                foreach (var t in newColl)
                {
                    coll.Add(t);
                }
            }
            catch { }
        }

        /// <summary>
        /// Finds the node before removing it, because the removal drops the tree's reference to it.
        /// If the removal succeeds but no group with iNewGroup_ID exists, the node stays out of the
        /// tree and false is returned. UpdateMeterMasterRelatedGroupAsync answers false with a full
        /// tree rebuild.
        /// </summary>
        public bool TopicMoveItem(int iID, int iNewGroup_ID, bool bIsGroup)
        {
            try
            {
                // seach item
                var t = GetTopicById(iID, bIsGroup);
                // remove from old collection
                if(TopicRemoveItem(iID, bIsGroup))
                {
                    // add to new collection
                    t.Group_ID = iNewGroup_ID;
                    // The moved node is marked selected, and TopicAddItem then expands the group
                    // that receives it.
                    t.IsSelected = true;
                    return TopicAddItem(t, iNewGroup_ID);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Removes the first match, checking the top level first and then going depth-first through
        /// groups. It returns right after Remove so the foreach does not continue over the changed
        /// collection.
        /// </summary>
        public bool TopicRemoveItem(int iID, bool bIsGroup)
        {
            try
            {
                foreach (Topic t in Topics)
                {
                    if (t.ID == iID && t.IsGroup == bIsGroup)
                    {
                        Topics.Remove(t);
                        return true;
                    }
                    else if (t.IsGroup)
                    {
                        if (TopicRemoveItem(t, iID, bIsGroup))
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        public bool TopicRemoveItem(Topic tParent, int iID, bool bIsGroup)
        {
            try
            {
                foreach (Topic t in tParent.ChildTopics)
                {
                    if (t.ID == iID && t.IsGroup == bIsGroup)
                    {
                        tParent.ChildTopics.Remove(t);
                        return true;
                    }
                    else if (t.IsGroup)
                    {
                        if (TopicRemoveItem(t, iID, bIsGroup))
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Group id 0 puts the node at the top level. Otherwise the target group is searched
        /// depth-first, the node is added and its new siblings are re-sorted. IsSelected is read
        /// before sorting and set again afterwards, and a selected node's new parent group is
        /// expanded. Returns false when no matching group exists.
        /// </summary>
        public bool TopicAddItem(Topic tNew, int iGroup_ID)
        {
            try
            {
                var bSelected = tNew.IsSelected;
                if (iGroup_ID == 0)
                {   // add directly to Topics
                    Topics.Add(tNew);
                    TopicSortItems(Topics);
                    if (bSelected) tNew.IsSelected = true;
                    return true;
                }
                else
                {
                    foreach (Topic t in Topics)
                    {
                        if (t.ID == iGroup_ID && t.IsGroup)
                        {
                            t.ChildTopics.Add(tNew);
                            TopicSortItems(t.ChildTopics);
                            if (bSelected)
                            {
                                tNew.IsSelected = true;
                                t.IsExpanded = true;
                            }
                            return true;
                        }
                        if (t.IsGroup)
                        {
                            if (TopicAddItem(t, tNew, iGroup_ID))
                                return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Recursive step for TopicAddItem, searching only below tParent with the same add, sort,
        /// select and expand steps.
        /// </summary>
        public bool TopicAddItem(Topic tParent, Topic tNew, int iGroup_ID)
        {
            try
            {
                var bSelected = tNew.IsSelected;
                foreach (Topic t in tParent.ChildTopics)
                {
                    if (t.ID == iGroup_ID && t.IsGroup)
                    {
                        t.ChildTopics.Add(tNew);
                        TopicSortItems(t.ChildTopics);
                        if (bSelected)
                        {
                            tNew.IsSelected = true;
                            t.IsExpanded = true;
                        }
                        return true;
                    }
                    if (t.IsGroup)
                    {
                        if (TopicAddItem(t, tNew, iGroup_ID))
                            return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Finds a group below tParent depth-first, gives it a new title and image, re-sorts its
        /// siblings and selects it. The loop breaks right after sorting, since the collection it
        /// enumerates was just rebuilt.
        /// </summary>
        private bool TopicUpdateGroupTitleAndImage(Topic tParent, int iGroup_Id, string sTitle, string sImagePath)
        {
            foreach (Topic t in tParent.ChildTopics)
            {
                if (t.IsGroup)
                {
                    if(t.ID == iGroup_Id)
                    {
                        t.Title = sTitle;
                        t.ImagePath = sImagePath;
                        TopicSortItems(tParent.ChildTopics);
                        t.IsSelected = true;
                        break;
                    }
                    if (TopicUpdateGroupTitleAndImage(t, iGroup_Id, sTitle, sImagePath))
                    {
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds a meter below tParent depth-first, sets its title and image, re-sorts its siblings
        /// and selects it. Returning right after the sort keeps the rebuilt collection from being
        /// enumerated further.
        /// </summary>
        private bool TopicUpdateMeterTitleAndImage(Topic tParent, int iMeter_Id, string sTitle, string sImagePath)
        {
            foreach (Topic t in tParent.ChildTopics)
            {
                if (t.IsGroup)
                {
                    if (TopicUpdateMeterTitleAndImage(t, iMeter_Id, sTitle, sImagePath))
                    {
                        return true;
                    }
                }
                else
                {
                    if (t.ID == iMeter_Id)
                    {
                        t.Title = sTitle;
                        t.ImagePath = sImagePath;
                        TopicSortItems(tParent.ChildTopics);
                        t.IsSelected = true;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds to t first the meters assigned to t, then the groups whose parent is t, each kind
        /// ordered by title; every such group is filled by a recursive call before it is attached.
        /// Every TopicFlat added here gets the margin of the last TopicsFlat entry plus 28. Because
        /// a group's own flat entry is added just before its recursive call, a top-level group at
        /// margin 0 has children at 28 and grandchildren at 56. Children receive the parent's
        /// IsExpanded value, and TopicsFlat ends up in depth-first order.
        /// </summary>
        private void TopicGetSubItems(ref Topic t)
        {
            try
            {
                var sId = t.ID.ToString();      // groups
                Topic parent;
                // Last() needs a non-empty TopicsFlat. LoadData always adds the group's own entry
                // first, and a failure here is passed to AppGlobal.ErrorHandler.
                var margin = TopicsFlat.Last().Margin;
                foreach (VELROREN.ViewModels.ItemViewModel item in Items.OrderBy(e => e.Title).Where(item => item.Content == sId))
                {
                    t.ChildTopics.Add(new Topic(item.Title, Convert.ToInt32(item.UniqueId), Convert.ToInt32(item.Content), false, false, false, item.ImagePath));
                    TopicsFlat.Add(new TopicFlat(item.Title, Convert.ToInt32(item.UniqueId), Convert.ToInt32(item.Content), false, false, false, t.IsExpanded, item.ImagePath, margin + 28));
                }
                foreach (VELROREN.ViewModels.ItemViewModel group in Groups.OrderBy(group => group.Title).Where(group => group.Content == sId))
                {
                    parent = new Topic(group.Title, Convert.ToInt32(group.UniqueId), Convert.ToInt32(group.Content), false, false, true, group.ImagePath);
                    TopicsFlat.Add(new TopicFlat(group.Title, Convert.ToInt32(group.UniqueId), Convert.ToInt32(group.Content), false, false, true, t.IsExpanded, group.ImagePath, margin + 28));
                    TopicGetSubItems(ref parent);
                    t.ChildTopics.Add(parent);
                }
            }
            catch (Exception ex)
            {
                VELROREN.AppGlobal.ErrorHandler(ex);
            }
        }

        /// <summary>
        /// Sorting before GroupBy keeps the groups in key order, because GroupBy emits groups in
        /// the order their keys first appear. Key and Title are both set to the description text.
        /// </summary>
        internal List<GroupInfoList<VELROREN.ViewModels.ItemViewModel>> GetGroupsByDescription(IEnumerable<VELROREN.ViewModels.ItemViewModel> items)
        {
            var sorted = new List<GroupInfoList<VELROREN.ViewModels.ItemViewModel>>();
            foreach (var g in items.OrderBy(item => item.Description).GroupBy(item => item.Description).Select(g => new { GroupName = g.Key, Items = g }))
            {
                var info = new GroupInfoList<VELROREN.ViewModels.ItemViewModel>();
                info.Key = g.GroupName;
                info.Title = g.GroupName;
                foreach (var item in g.Items)
                {
                    info.Add(item);
                }
                sorted.Add(info);
            }
            return sorted;
        }

        /// <summary>
        /// Groups by the upper-cased first character of Title, so "apple" and "Avocado" share group
        /// "A". Every Title must be non-empty, since Title[0] is read.
        /// </summary>
        internal List<GroupInfoList<VELROREN.ViewModels.ItemViewModel>> GetGroupsByLetter(IEnumerable<VELROREN.ViewModels.ItemViewModel> items)
        {
            var sorted = new List<GroupInfoList<VELROREN.ViewModels.ItemViewModel>>();
            foreach (var g in items.OrderBy(item => item.Title).GroupBy(item => item.Title[0].ToString().ToUpper()).Select(g => new { GroupName = g.Key, Items = g }))
            {
                var info = new GroupInfoList<VELROREN.ViewModels.ItemViewModel>();
                info.Key = g.GroupName;
                info.Title = g.GroupName;
                foreach (var item in g.Items)
                {
                    info.Add(item);
                }
                sorted.Add(info);
            }
            return sorted;
        }
#region INotifyPropertyChanged Members 

        // Occurs when a property value changes. 
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // Invoked when a property value changes to notify the UI that 
        // it should get the new property value using the appropriate getter. 
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
        /// <summary>
        /// MemberwiseClone makes a shallow copy. The copy shares the same collection objects, so
        /// clearing or filling Items on one instance also changes the other, and it starts with the
        /// same PropertyChanged subscribers.
        /// </summary>
        public MainViewModel GetCopy()
        {
            return (MainViewModel)this.MemberwiseClone();
        }
    }
}
