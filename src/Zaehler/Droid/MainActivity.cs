/*
 * Hosts the Android start activity of the Xamarin.Forms app. At creation it stores the screen size
 * in dp and pixels in static App fields, starts a background store check that sets App.IsTrial and
 * calls App.UpdateLicense, and then loads the shared App. Results from file pickers come back
 * through OnActivityResult, which branches on the shared VELROREN.App.ActivityResultType value and
 * resets it to 0 afterwards. GetRealPathFromURI and its helpers turn a returned URI into a file
 * path for those reads. PurchaseItem and WasItemPurchased each connect to the store, change the
 * trial flag only when it differs, and disconnect in finally.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Collections.ObjectModel;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;

using Plugin.InAppBilling;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using VELROREN;
using Android.OS;
using Android;


namespace Zaehler.Droid
{
    /// <summary>
    /// ScreenSize and Orientation are handled in place, so rotating the device does not recreate
    /// the activity or rerun OnCreate, and the screen values captured there keep their first
    /// measurement.
    /// </summary>
    [Activity(Label = "@string/AppName"
              , Icon = "@drawable/ic_launcher"
              , Theme = "@style/MyTheme"
              , MainLauncher = true
              , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // The tab bar and toolbar layouts are assigned before base.OnCreate, and Essentials is
            // initialised right after it, ahead of any Essentials use such as the connectivity
            // check in PurchaseItem.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);
            Xamarin.Essentials.Platform.Init(this, bundle);

            // security
            InitBilling();

            try
            {
                // Pixels divided by density give dp, and the cast truncates: 1920 px at density
                // 3.0 gives ScreenHeight 640 while ScreenHeightPx keeps 1920, and 1921 px gives
                // 640.33, stored as 640.
                VELROREN.App.ScreenHeight = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);
                VELROREN.App.ScreenHeightPx = Resources.DisplayMetrics.HeightPixels;
                VELROREN.App.ScreenWidth = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
                VELROREN.App.ScreenWidthPx = Resources.DisplayMetrics.WidthPixels;
                // Any failure in this block is swallowed, leaving the App screen fields and
                // HasHardwareKeys at whatever values they held before.
                App.HasHardwareKeys = ViewConfiguration.Get(Android.App.Application.Context).HasPermanentMenuKey;
            }
            catch { }


            // Forms must be initialised before LoadApplication, and the screen fields above are
            // already set when the App instance is constructed.
            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new VELROREN.App());
        }


        // if app is closed using the back button on the android device, then onDestroy will fail
        // thats why it's wrapped in a try catch
        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
            }
            catch { }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            try
            {
                // Essentials receives the permission result first so its pending permission
                // requests can complete; an exception from either call is dropped.
                Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            catch { }
        }

        /// <summary>
        /// As async void, this returns to Android at the first await and finishes later;
        /// ActivityResultType is reset to 0 only after all awaits, whether or not the result code
        /// was Ok.
        /// </summary>
        protected async override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                try
                {
                    string sPath = "";

                    switch (VELROREN.App.ActivityResultType)
                    {
                        case (int)mdlConst.eOneDriveRequest.Picker: // restore from file manager
                            // The path comes from the "Path" string extra of the returned intent.
                            // After a successful restore, IsDataLoaded is set to false before the
                            // current page is popped, and the file is then deleted whether the
                            // restore succeeded or not.
                            sPath = data.GetStringExtra("Path");
                            if (await VELROREN.Data.Backup.Restore(sPath, Xamarin.Forms.Application.Current.MainPage.Navigation))
                            {
                                try { VELROREN.App.ViewModel.IsDataLoaded = false; }
                                catch { }
                                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
                            }

                            File.Delete(sPath);
                            break;
                        case 3: // restore from google drive
                            // A path that cannot be resolved arrives as null or empty and produces
                            // the file-not-found toast instead of a restore attempt.
                            sPath = GetRealPathFromURI(this, data.Data);

                            if (!string.IsNullOrEmpty(sPath))
                            {
                                if (await VELROREN.Data.Backup.Restore(sPath, Xamarin.Forms.Application.Current.MainPage.Navigation))
                                {
                                    try { VELROREN.App.ViewModel.IsDataLoaded = false; }
                                    catch { }
                                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
                                }
                            }
                            else
                            {
                                string sFileNotFound = mdlFunctions.Literal("File not found", "SYS_MsgErrorFileNotFound_Title");
                                Android.Widget.Toast.MakeText(Android.App.Application.Context, sFileNotFound, Android.Widget.ToastLength.Short).Show();
                            }
                            break;
                        case 4: // import for standard addon
                            sPath = GetRealPathFromURI(this, data.Data);

                            if (!string.IsNullOrEmpty(sPath))
                            {
                                // A new collection replaces any earlier import, and each line of
                                // the file becomes one entry, so a three-line file gives three
                                // strings. The import page is then pushed with the request code as
                                // text, and any read failure shows the same file-not-found toast.
                                Shared.ViewModels.MainViewModel.ImportReadings = new ObservableCollection<string>();

                                try
                                {
                                    using (StreamReader sr = new StreamReader(sPath))
                                    {
                                        while (sr.Peek() >= 0)
                                        {
                                            Shared.ViewModels.MainViewModel.ImportReadings.Add(sr.ReadLine());
                                        }
                                    }

                                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new Shared.MeterReadingImportPage(requestCode.ToString()));
                                }
                                catch
                                {
                                    string sFileNotFound = mdlFunctions.Literal("File not found", "SYS_MsgErrorFileNotFound_Title");
                                    Android.Widget.Toast.MakeText(Android.App.Application.Context, sFileNotFound, Android.Widget.ToastLength.Short).Show();
                                }
                            }
                            else
                            {
                                string sFileNotFound = mdlFunctions.Literal("File not found", "SYS_MsgErrorFileNotFound_Title");
                                Android.Widget.Toast.MakeText(Android.App.Application.Context, sFileNotFound, Android.Widget.ToastLength.Short).Show();
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from any branch end here, and the reset of ActivityResultType
                    // below still runs.
                    AppGlobal.ErrorHandler(ex);
                }
            }
            VELROREN.App.ActivityResultType = 0;
        }

        /// <summary>
        /// Connects to the store and reads the in-app purchase history. If any purchase is still
        /// pending, it installs an update handler and returns; otherwise, if any is purchased,
        /// WasItemPurchased decides the trial flag. With a null history or no such purchase, the
        /// app is marked as trial. Any exception is dropped, leaving IsTrial unchanged.
        /// </summary>
        private async void InitBilling()
        {
            try
            {
                // first we connect, of fail... we can't do much... but at least we try our best
                await CrossInAppBilling.Current.ConnectAsync(true);

                // next, we fetch the purchase history
                var purchaseHistory = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);

                if (purchaseHistory != null)
                {
                    // is there an item in the purchase list that we are already un-finalized?
                    if (purchaseHistory.Any(p => p.State == PurchaseState.PaymentPending))
                    {
                        // this will just acknowledge it
                        Plugin.InAppBilling.InAppBillingImplementation.OnAndroidPurchasesUpdated = async (billingResult, purchases) =>
                        {
                            // When the store reports updated purchases, each one is finalized by
                            // its transaction id, and WasItemPurchased then rereads the history
                            // for the productId field and updates IsTrial.
                            foreach (var purchase in purchases)
                            {
                                // Acknowledge purchase
                                await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.TransactionIdentifier);
                            }
                            await WasItemPurchased(productId);
                        };
                        return;
                    }
                }

                // did we get any purchases?
                if (purchaseHistory != null)
                {
                    // or do we have a purchase that we already paid for?
                    if (purchaseHistory.Any(p => p.State == PurchaseState.Purchased))
                    {
                        // allright, this could be a simple acknolwdgement that is needed!
                        // we just call this but if there are no purchase we do nothing
                        await WasItemPurchased(productId);
                        // WasItemPurchased disconnects in its own finally, so no disconnect is
                        // needed on this path.
                        return;
                    }
                }

                // Reached when the history is null or holds no pending and no purchased item.
                App.IsTrial = true;
                App.UpdateLicense();
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            catch { }
        }

        public static void BuyFullVersion()
        {
            // The returned task is not awaited, so the purchase flow, its toasts and the trial
            // change happen after this method has returned.
            PurchaseItem(productId);
        }

        /// <summary>
        /// Returns true only when the store hands back a purchase in the Purchased state. Every
        /// other path (no internet, no store connection, a null purchase, another state, or an
        /// exception) returns false. The finally block disconnects on all paths, including the
        /// early returns.
        /// </summary>
        public static async Task<bool> PurchaseItem(string productId)
        {
            var billing = CrossInAppBilling.Current;

            try
            {
                // check for intenet connectivity, as we are going to need it to connect to the store
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, "No Internet", Android.Widget.ToastLength.Short).Show();
                    return false;
                }

                // connect to the store
                var connected = billing.IsConnected;
                if (!connected)
                    connected = await billing.ConnectAsync();

                if (!connected)
                {
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, "No connection to Google Play", Android.Widget.ToastLength.Short).Show();
                    return false;
                }

                try
                {
                    // try to purchase the product
                    var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase);

                    if (purchase != null)
                    {
                        if (purchase.State == PurchaseState.Purchased)
                        {
                            // if purchased, then acknowledge purchase, set flag that user owns the product
                            bool oldIsTrial = App.IsTrial;
                            App.IsTrial = false;
                            if (App.IsTrial != oldIsTrial)
                                App.UpdateLicense();

                            // Acknowledge purchase
                            try
                            {
                                // A failed finalize is ignored, and the method still returns true
                                // because the purchase state was Purchased.
                                await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.TransactionIdentifier);
                            }
                            catch { }
                            return true;
                        }
                    }
                }
                catch (InAppBillingPurchaseException ipcex)
                {
                    // Specific billing purchase exception handling
                    // This can be more specific with checking error codes and reasons

                    string errorMessage = string.Empty;

                    // Only the first five listed errors set a message; InvalidProduct,
                    // ProductRequestFailed, RestoreFailed and any other error leave it empty, so
                    // no toast is shown.
                    switch (ipcex.PurchaseError)
                    {
                        case PurchaseError.AppStoreUnavailable:
                            // Oops, Google Play seems to be down or something. Tell user to try again later.
                            errorMessage = "Currently the app store seems to be unavailable. Try again later.";
                            break;
                        case PurchaseError.BillingUnavailable:
                            // Billing API version is not supported for the type requested
                            errorMessage = "Billing seems to be unavailable, please try again later.";
                            break;
                        case PurchaseError.PaymentInvalid:
                            errorMessage = "Payment seems to be invalid, please try again.";
                            break;
                        case PurchaseError.PaymentNotAllowed:
                            errorMessage = "Payment does not seem to be enabled/allowed, please try again.";
                            break;
                        case PurchaseError.ServiceUnavailable:
                            errorMessage = "Service is not available, please try again later.";
                            break;
                        case PurchaseError.InvalidProduct:
                            break;
                        case PurchaseError.ProductRequestFailed:
                            break;
                        case PurchaseError.RestoreFailed:
                            break;
                    }

                    if (!string.IsNullOrWhiteSpace(errorMessage))
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, errorMessage, Android.Widget.ToastLength.Short).Show();
                }
                catch (Exception ex)
                {
                    // Something else has gone wrong, log it
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, "Issue connecting: " + ex.Message, Android.Widget.ToastLength.Short).Show();
                }
            }
            finally
            {
                // disconnect
                await billing.DisconnectAsync();
            }

            // nope, no purchase #fail
            return false;
        }


        /// <summary>
        /// Reports whether any in-app purchase in the history has the given product id; the
        /// purchase state is not checked. IsTrial is set to the opposite of that result, and
        /// UpdateLicense is called only on a change. With no connection or an exception, it returns
        /// false and leaves IsTrial untouched. A null history makes the comparison null, which is
        /// not true, so the app is marked as trial.
        /// </summary>
        public async Task<bool> WasItemPurchased(string productId)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                // try to see if it's all connected/so
                var connected = billing.IsConnected;
                if (!connected)
                    connected = await billing.ConnectAsync();

                // nope? no connection to the store
                if (!connected)
                    return false;

                // next, we fetch the purchase history
                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                bool bIsLicenced = false;
                // if we have some purchases, check them
                // is any of the purchase from the kind we are looking for??
                if (purchases?.Any(p => p.ProductId == productId) == true)
                {
                    bIsLicenced = true;
                }

                // finally, check if it's actually set properly
                bool oldIsTrial = App.IsTrial;
                App.IsTrial = !bIsLicenced;
                if (App.IsTrial != oldIsTrial)
                    App.UpdateLicense();

                // finally :) return the kindness we have received
                return bIsLicenced;
            }
            catch (InAppBillingPurchaseException) { }
            catch (Exception) { }
            finally
            {
                // disconnect
                await billing.DisconnectAsync();
            }
            return false;
        }



        /// <summary>
        /// Get actual file path from file manager URI.
        /// </summary>
        public static string GetRealPathFromURI(Android.Content.Context context, Android.Net.Uri uri)
        {
            // Document URIs on KitKat and later are decoded by their provider authority. Otherwise
            // a content URI is read through its _data column, a file URI returns its path, and any
            // other scheme gives null.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat && Android.Provider.DocumentsContract.IsDocumentUri(context, uri))
            {
                if (isExternalStorageDocument(uri))
                {
                    // A document id such as "primary:Download/x.csv" splits into the type
                    // "primary" and the rest, giving ExternalStorageDirectory + "/Download/x.csv";
                    // "home" maps to the public Documents folder, and a volume id like "1234-ABCD"
                    // gives "/storage/1234-ABCD/...".
                    string[] docId = Android.Provider.DocumentsContract.GetDocumentId(uri).Split(':');
                    string type = docId[0];

                    if ("primary".Equals(type, StringComparison.OrdinalIgnoreCase))
                        return Android.OS.Environment.ExternalStorageDirectory + "/" + docId[1];
                    else if ("home".Equals(type, StringComparison.OrdinalIgnoreCase))
                        return Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).AbsolutePath + "/" + docId[1];
                    else
                        return "/storage/" + type + "/" + docId[1];
                }
                else if (isDownloadsDocument(uri))
                {
                    Android.Database.ICursor cursor = null;
                    try
                    {
                        // The display name is tried first and joined to the public Downloads
                        // folder. Without it, a "raw:" id already holds a path, and any other id
                        // must be numeric for Convert.ToInt64 before it is appended to the public
                        // downloads URI and looked up through _data.
                        string[] projection = { Android.Provider.MediaStore.MediaColumns.DisplayName };
                        cursor = context.ContentResolver.Query(uri, projection, null, null, null);

                        if (cursor != null && cursor.MoveToFirst())
                        {
                            string fileName = cursor.GetString(0);
                            if (fileName != null)
                                return System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, fileName);
                        }
                    }
                    finally
                    {
                        // The cursor is closed in finally, so it is also closed on the early
                        // return above.
                        if (cursor != null)
                            cursor.Close();
                    }


                    string id = Android.Provider.DocumentsContract.GetDocumentId(uri);
                    if (id.StartsWith("raw:"))
                    {
                        return id.Replace("raw:", "");
                    }

                    //else prepend it with default download path
                    var contentUri = Android.Content.ContentUris.WithAppendedId(Android.Net.Uri.Parse("content://downloads/public_downloads"), Convert.ToInt64(id));
                    return getDataColumn(context, contentUri, null, null);
                }
                else if (isMediaDocument(uri))
                {
                    // An id such as "image:42" selects the external Images table, and the row with
                    // _id 42 is then queried for its _data column.
                    string[] docId = Android.Provider.DocumentsContract.GetDocumentId(uri).Split(':');
                    string type = docId[0];

                    Android.Net.Uri contentUri = null;
                    if ("image".Equals(type))
                        contentUri = Android.Provider.MediaStore.Images.Media.ExternalContentUri;
                    else if ("video".Equals(type))
                        contentUri = Android.Provider.MediaStore.Video.Media.ExternalContentUri;
                    else if ("audio".Equals(type))
                        contentUri = Android.Provider.MediaStore.Audio.Media.ExternalContentUri;

                    string selection = "_id=?";
                    string[] selectionArgs = new string[] { docId[1] };

                    return getDataColumn(context, contentUri, selection, selectionArgs);
                }
            }

            if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
                return getDataColumn(context, uri, null, null);
            else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
                return uri.Path;

            return null;
        }

        /// <summary>
        /// Queries only the _data column and reads it from the first row. It returns null when the
        /// cursor is null or empty, and GetColumnIndexOrThrow throws if the provider does not
        /// return that column. The cursor is closed in finally on every path.
        /// </summary>
        public static string getDataColumn(Android.Content.Context context, Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            Android.Database.ICursor cursor = null;
            string column = "_data";
            string[] projection = { column };
            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int column_index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(column_index);
                }
            }
            finally
            {
                if (cursor != null)
                    cursor.Close();
            }
            return null;
        }

        /// <summary>
        /// Authority checks are exact, case-sensitive string comparisons, and a null authority
        /// simply gives false.
        /// </summary>
        public static bool isExternalStorageDocument(Android.Net.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        public static bool isDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        public static bool isMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        /// <summary>
        /// Store product id used by BuyFullVersion, by the pending-purchase handler in InitBilling
        /// and by the purchased check in InitBilling.
        /// </summary>
        static string productId = "full_version_1";
    }
}
