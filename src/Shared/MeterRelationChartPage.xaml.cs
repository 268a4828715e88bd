/*
 * Shows a chart and a readings list for a relation between meters, identified by the ID passed to
 * the constructor. OnAppearing loads the relation item and then the first meter group into
 * DefaultViewModel, merging any extra meters b, c and d through AddData. When a second meter is
 * set, its group is built in a separate view model the same way and handed to CalculateData. The
 * page then either shows the chart and its pickers or hides them behind a no-data label. The
 * shared flag _bDontSynchronize stops the picker handlers from reloading while OnAppearing changes
 * selections itself.
 */
using System;
using System.Linq;
using Xamarin.Forms;

using VELROREN;
using VELROREN.Controls;
using Shared.ViewModels;


namespace Shared
{
    public partial class MeterRelationChartPage : ContentPage
    {
        #region Properties
        /// <summary>
        /// Parsed as an int in OnAppearing; a non-numeric value makes the page pop itself off the
        /// navigation stack.
        /// </summary>
        private string _sUniqueID = "";
        /// <summary>
        /// Re-read from the roaming setting "ChartSeriesType" on each appearance that has
        /// statistics; a failed parse leaves it 0.
        /// </summary>
        private int _iChartSeriesType = 0;
        /// <summary>
        /// Remembered statistic selection; OnAppearing restores cboStatistic to it, and the handler
        /// overwrites it only when not suppressed.
        /// </summary>
        private int _iComboBoxSelectedIndex = 0;
        private bool _bIsLandscape = false;
        /// <summary>
        /// Width threshold for the selection grid; for example, a 360-wide screen is narrower than
        /// 420, so the month and year pickers move to a second row.
        /// </summary>
        private int _iMinWidthForOneRowSelectionGrid = 420;
        /// <summary>
        /// False until the first chart load and layout pass; CurrentPageChanged clears it to force
        /// both again.
        /// </summary>
        private bool _bInitialized = false;
        /// <summary>
        /// Once set by a data load, every later appearance that reaches the chart branch reloads
        /// the chart contents.
        /// </summary>
        private bool _bDataLoaded = false;
        /// <summary>
        /// True for the whole OnAppearing body and cleared in its finally block, so selection
        /// changes made there trigger no extra chart loads.
        /// </summary>
        private bool _bDontSynchronize = false;
        /// <summary>
        /// When true, the next OnAppearing clears it and returns before any loading.
        /// </summary>
        private bool _bPdfIsCreated = false;
        private float _fDisplayDensity;
        private bool _bIsTablet = false;


        private MeterViewModel _defaultViewModel;
        /// <summary>
        /// Created on first access; its IsDataLoaded flag decides whether OnAppearing fetches the
        /// meter data again.
        /// </summary>
        public MeterViewModel DefaultViewModel
        {
            get
            {
                if (_defaultViewModel == null)
                {
                    _defaultViewModel = new MeterViewModel();
                }
                return _defaultViewModel;
            }
        }
        /// <summary>
        /// Null until OnAppearing loads it; it then becomes the page's BindingContext.
        /// </summary>
        public RelationItemViewModel Item { get; set; } = null;
        #endregion


        #region Initializing the Page
        /// <summary>
        /// Only stores the ID and sets up texts and layout; all data loading is left to
        /// OnAppearing.
        /// </summary>
        public MeterRelationChartPage(string sUniqueID)
        {
            try
            {
                _sUniqueID = sUniqueID;

                InitializeComponent();
                Title = mdlFunctions.Literal("Relations", "LitRelations");
                lblNoStatisticData.Text = mdlFunctions.Literal("No statistic data...", "lblNoStatisticData.Text");
                lblMonth.Text = mdlFunctions.Literal("Month", "lblMonth.Text");
                lblZaehlervers_Nr.Text = mdlFunctions.Literal("Version", "lblVersionNr.Text");
                lblConsumption.Text = mdlFunctions.Literal("Result", "LitResult");
                lblChangeToLastMonthCaption.Text = mdlFunctions.Literal("Change to previous month:", "lblChangeToLastMonthCaption.Text");
                lblChangeToLastYearsMonthCaption.Text = mdlFunctions.Literal("Change to previous year's month:", "lblChangeToLastYearsMonthCaption.Text");

                if (App.ScreenWidth < _iMinWidthForOneRowSelectionGrid)
                {
                    Grid.SetRow(dprMonth, 1);
                    Grid.SetColumn(dprMonth, 0);
                    Grid.SetRow(dprYear, 1);
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex, "");
            }
        }

        /// <summary>
        /// Clearing _bInitialized makes OnAppearing reload the chart and redo the layout even when
        /// the statistic index is unchanged.
        /// </summary>
        public void CurrentPageChanged()
        {
            _bInitialized = false;
            OnAppearing();
        }

        /// <summary>
        /// An async void override, so failures are reported through AppGlobal.ErrorHandler rather
        /// than passed to the caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (_bPdfIsCreated)
            {
                _bPdfIsCreated = false;
                return;
            }

            try
            {
                int iUniqueID = 0;
                if (int.TryParse(_sUniqueID, out iUniqueID))
                {
                    _bDontSynchronize = true;
                    if (!DefaultViewModel.IsDataLoaded)
                    {
                        _bDataLoaded = true;
                        Item = await App.ViewModel.LoadMeterRelationAsync(iUniqueID);

                        await DefaultViewModel.LoadData(Item.Meter1_Id, true);
                        // Each extra meter with an ID above 0 is loaded into its own view model
                        // and merged into the first group, in the order b, c, d.
                        if (Item.Meter1b_Id > 0)
                        {
                            MeterViewModel AddViewModel = new MeterViewModel();
                            await AddViewModel.LoadData(Item.Meter1b_Id, true);
                            AddData(DefaultViewModel, AddViewModel);
                        }

                        if (Item.Meter1c_Id > 0)
                        {
                            MeterViewModel AddViewModel = new MeterViewModel();
                            await AddViewModel.LoadData(Item.Meter1c_Id, true);
                            AddData(DefaultViewModel, AddViewModel);
                        }

                        if (Item.Meter1d_Id > 0)
                        {
                            MeterViewModel AddViewModel = new MeterViewModel();
                            await AddViewModel.LoadData(Item.Meter1d_Id, true);
                            AddData(DefaultViewModel, AddViewModel);
                        }

                        // The second group is merged in its own view model in the same b, c, d
                        // order before CalculateData receives it.
                        if (Item.Meter2_Id > 0)
                        {
                            MeterViewModel AddViewModel = new MeterViewModel();
                            await AddViewModel.LoadData(Item.Meter2_Id, true);
                            if (Item.Meter2b_Id > 0)
                            {
                                MeterViewModel AddViewModel2 = new MeterViewModel();
                                await AddViewModel2.LoadData(Item.Meter2b_Id, true);
                                AddData(AddViewModel, AddViewModel2);
                            }

                            if (Item.Meter2c_Id > 0)
                            {
                                MeterViewModel AddViewModel2 = new MeterViewModel();
                                await AddViewModel2.LoadData(Item.Meter2c_Id, true);
                                AddData(AddViewModel, AddViewModel2);
                            }

                            if (Item.Meter2d_Id > 0)
                            {
                                MeterViewModel AddViewModel2 = new MeterViewModel();
                                await AddViewModel2.LoadData(Item.Meter2d_Id, true);
                                AddData(AddViewModel, AddViewModel2);
                            }

                            CalculateData(AddViewModel);
                        }
                    }

                    this.BindingContext = Item;
                    // The combos are filled only on the first appearance, while they still have no
                    // ItemsSource.
                    if (cboStatistic.ItemsSource == null)
                    {
                        FillCombos();
                    }
                    // Without statistics, the chart, statistic combo and pickers are hidden and
                    // PDF creation is disabled.
                    if (DefaultViewModel.StatisticValues == null || DefaultViewModel.StatisticValues.Count == 0)
                    {
                        LineChart.IsVisible = false;
                        lblNoStatisticData.IsVisible = true;
                        lblNoStatisticData.VerticalOptions = LayoutOptions.Start;
                        cboStatistic.IsVisible = false;
                        dprYear.IsVisible = false;
                        dprMonth.IsVisible = false;
                        abbCreatePDF.IsEnabled = false;
                    }
                    else
                    {
                        int.TryParse(AppGlobal.getRoamingSetting("ChartSeriesType", 0).ToString(), out _iChartSeriesType);
                        // If the combo already shows the remembered index, the chart is loaded
                        // here; otherwise the index is only restored.
                        if (cboStatistic.SelectedIndex == _iComboBoxSelectedIndex)
                        {
                            if (_bDataLoaded || !_bInitialized)
                            {
                                // The list source is cleared before LoadChartContents refills it.
                                lstMeterReadings.ItemsSource = null;
                                await LoadChartContents();
                            }
                            if (!_bInitialized)
                            {
                                _bInitialized = true;
                                InvalidateMeasure();
                                // Calls the size handler directly so the selection grid is laid
                                // out once after the first load.
                                Grid_SizeChanged(grdSelection, new EventArgs());
                            }
                        }
                        else
                        {
                            cboStatistic.SelectedIndex = _iComboBoxSelectedIndex;
                        }

                        try
                        {
                            // Points the pickers at the newest reading; for example, a reading
                            // from March gives month index 3 - 1 = 2. Any exception is swallowed
                            // so that this step cannot abort the page.
                            var readings = DefaultViewModel.StatisticValues.OrderByDescending(r => r.ReadingTime);
                            dprYear.SelectedIndex = dprYear.Items.IndexOf(readings.First().ReadingTime.Year.ToString());
                            dprMonth.SelectedIndex = readings.First().ReadingTime.Month - 1;
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex, "");
            }
            finally
            {
                // Always reset, even after an error, so the picker handlers work again.
                _bDontSynchronize = false;
            }
        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs SetUI on every size allocation, for example after a rotation.
            SetUI();
        }
        #endregion


        #region Event Handlers
        /// <summary>
        /// Acts only when the combo differs from the remembered index; while suppressed, the
        /// remembered index is kept.
        /// </summary>
        private async void cboStatistic_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                if (cboStatistic.SelectedIndex != _iComboBoxSelectedIndex)
                {
                    if (!_bDontSynchronize)
                    {
                        _iComboBoxSelectedIndex = cboStatistic.SelectedIndex;
                    }

                    // On a narrow portrait page, statistics 1 and 3 place the year picker in
                    // column 1 and all others in column 0.
                    if ((_iComboBoxSelectedIndex == 1 || _iComboBoxSelectedIndex == 3) && !_bIsLandscape && Width < _iMinWidthForOneRowSelectionGrid)
                    {
                        Grid.SetColumn(dprYear, 1);
                    }
                    else if (!_bIsLandscape && Width < _iMinWidthForOneRowSelectionGrid)
                    {
                        Grid.SetColumn(dprYear, 0);
                    }

                    if (!_bDontSynchronize && DefaultViewModel.IsDataLoaded)
                    {
                        await LoadChartContents();
                        // After the reload, scrolls the list so the selected item appears at the
                        // top.
                        lstMeterReadings.ScrollTo(lstMeterReadings.SelectedItem, ScrollToPosition.Start, true);
                    }
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex, "");
            }
        }

        private async void dprYear_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Reloads only after data exists and outside OnAppearing's own selection changes.
                if (!_bDontSynchronize && DefaultViewModel.IsDataLoaded)
                {
                    await LoadChartContents();
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex, "");
            }
        }

        private async void dprMonth_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Uses the same guard as the year picker, so programmatic month changes made in
                // OnAppearing do not reload the chart.
                if (!_bDontSynchronize && DefaultViewModel.IsDataLoaded)
                {
                    await LoadChartContents();
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex, "");
            }
        }
        #endregion
    }
}
