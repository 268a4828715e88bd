using VELROREN.Data;
using Shared;
using Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
#if __MOBILE__
using Zaehler.Droid;
#endif
namespace VELROREN
{
    [Android.App.Application(Debuggable = false)]
    public partial class App : Application
    {
        static MainViewModel _viewModel;

        #region Startup
        public App()
        {
            InitializeComponent();
            MainPage = new NavigationPage(new MainPage());
        }
        protected override void OnStart()
        {
            // Handle when your app starts
            DeleteObsoleteImageFiles();
        }
        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }
        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        #region Static Values
        public static int ScreenHeightPx = 0;
        public static int ScreenHeight = 0;
        public static int ScreenWidthPx = 0;
        public static int ScreenWidth = 0;
        public static bool HasHardwareKeys = false;
        #endregion // Static Values

        #region View Model

        public static MainViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = new MainViewModel();
                }
                return _viewModel;
            }
        }

        #endregion // View Model
        #endregion // Startup

        #region Methods
        public static bool IsMobile()
        {
            return true;
        }

        public static async Task ShowSettings(object sender, EventArgs e)
        {
            try
            {
                ToolbarItem btn = (ToolbarItem)sender;
                ContentPage p = (ContentPage)btn.Parent;
                await p.Navigation.PushAsync(new SettingsPage());
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }

        }

        private async void DeleteObsoleteImageFiles()
        {
            // delete all old images that are not used anymore
            try
            {
                string sActDefaultImagePath = MainDataSource.DefaultImagePath;
                string sActDefaultGroupImagePath = MainDataSource.DefaultGroupImagePath;
                List<string> LstImgNames = await ViewModel.GetImageFileList();
                // go through all files
                foreach (FileInfo theNextFile in AppGlobal.localFolder.EnumerateFiles())
                {
                    // check extension
                    if (theNextFile.Extension.ToLower() == ".jpg" || theNextFile.Extension.ToLower() == ".jpeg" || theNextFile.Extension.ToLower() == ".png" || theNextFile.Extension.ToLower() == ".bmp" || theNextFile.Extension.ToLower() == ".gif")
                    {
                        if (sActDefaultImagePath != theNextFile.Name && sActDefaultGroupImagePath != theNextFile.Name && !LstImgNames.Contains(theNextFile.Name) && !LstImgNames.Contains(theNextFile.FullName))
                        {
                            // check for in-use
                            try
                            {
                                theNextFile.Delete();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public static void ShowMarketPlace()
        {
            try
            {
                MainActivity.BuyFullVersion();                
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }
        }


        // returns True if is not at the trial limit
        public static async Task<bool> CheckTrialCounter(string sKey, int iMaxCount = 3)
        {
            try
            {
                int iV = 0;
                bool bAtLimit = false;
                // check if app is trial version
                    if (int.TryParse(AppGlobal.getRoamingSetting(sKey, (object)0).ToString(), out iV))
                    {
                        if (iV > iMaxCount)
                        {
                            // can't be above iMaxCount
                            bAtLimit = true;
                        }
                        else
                        {
                            // usually count should be saved in Roaming Settings but we can't rely on that, so double check the counter of the view model against the allowed count
                            if (await App.ViewModel.GetTrialCounter() >= iMaxCount)
                            {
                                bAtLimit = true;
                            }
                        }
                        if (bAtLimit)
                        {
                            // show the message about Buying the app
                            if (await mdlFunctions.MsgBox("Buy the app?", "Trial limit expired", new List<string> { "YES", "NO" }, "MsgTrial_" + sKey) == 0)
                            {
                                ShowMarketPlace();
                            }
                            return false;
                        }
                    }
                return true;
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
                return true;
            }
        }

        public static void IncrementTrialCounter(string skey)
        {
            try
            {
                int iV = 0;
                if (int.TryParse(AppGlobal.getRoamingSetting(skey, (object)0).ToString(), out iV))
                {
                    if (iV < 0)
                    {
                        // should never be smaller than 0
                        iV = 0;
                    }
                    AppGlobal.setRoamingSetting(skey, (object)(iV + 1));
                }
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }
        }

        public static bool IsTrial
        {
            get 
            {
                return _IsTrial;
            }
            set 
            {
                _IsTrial = value;
            }
        }
        private static bool _IsTrial = false;

        #region LicensChange
        public static event LicenseChangedEventHandler LicenseChanged;

        public static void UpdateLicense()
        {
            try
            {
                LicenseChanged?.Invoke(null, null);
            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);

            }
        }
        public static int ActivityResultType = 0;

        #endregion // LicensChange

        #endregion
    }

    #region appEvents
    public delegate void LicenseChangedEventHandler(object sender, LicenseChangedEventArgs e);
    public class LicenseChangedEventArgs : EventArgs
    {
        public Dictionary<string, object> PageState { get; set; }

        public LicenseChangedEventArgs(Dictionary<string, object> pageState)
        {
            PageState = pageState;
        }
    }
    #endregion // appEvents
}
