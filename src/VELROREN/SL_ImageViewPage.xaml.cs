/*
 * Displays one image as a full page. Its source and optional title come from a semicolon-separated
 * argument string given to the constructor, and they are applied each time the page appears.
 */
using PinchGesture;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VELROREN
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageViewPage : ContentPage
    {
        private string _sOpenArgs = "";
        public ImageViewPage(string sOpenArgs)
        {
            // The argument is only stored here; it is parsed on each OnAppearing.
            _sOpenArgs = sOpenArgs;

            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                string[] arParams = null;
                string sImage = null;

                if (_sOpenArgs != null)
                {
                    try
                    {
                        // For example, "photo.png;Photo" sets the image to photo.png and the title
                        // to Photo. Any parts after the second are ignored, and with only one part
                        // the title is left alone.
                        arParams = _sOpenArgs.Split(';');
                        //Image
                        sImage = arParams[0];
                        // If Length > 1 then Title
                        if (arParams.Length > 1) base.Title = arParams[1];
                    }
                    catch
                    {
                        // The fallback uses the whole argument string as the image source.
                        sImage = _sOpenArgs;
                    }

                    // A string assigned to Source converts implicitly to an ImageSource: a URI
                    // source for an absolute URI, otherwise a file source.
                    imgImage.Source = sImage;
                }
            }
            catch (Exception ex)
            {
                // Any other failure goes to the app's shared error handler.
                AppGlobal.ErrorHandler(ex, "", true, true, "");
            }
        }
    }
}
