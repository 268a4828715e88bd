/*
 * Limits a Xamarin.Forms entry on Android to number input. After the base renderer builds the
 * native text field, the renderer sets its raw input type to signed decimal numbers.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Widget;

[assembly: ExportRenderer(typeof(VELROREN.Controls.NumericEntry), typeof(VELROREN.Controls.NumericEntryRenderer))]
namespace VELROREN.Controls
{
    public class NumericEntry : Xamarin.Forms.Entry
    {

    }
    public class NumericEntryRenderer : EntryRenderer
    {
        public NumericEntryRenderer()
        {
        }

        public NumericEntryRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// This is the Java-handle constructor that Xamarin.Android uses to activate the managed
        /// object. It builds on the application context and ignores the handle.
        /// </summary>
        public NumericEntryRenderer(IntPtr handle, JniHandleOwnership transfer) : base(Android.App.Application.Context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            // Any exception during setup, including one from the base renderer, is swallowed and
            // leaves the field as the base built it.
            try
            {
                //Get Default values and set them
                base.OnElementChanged(e);
                if (Control != null)
                {
                    // The number class plus the sign and decimal flags allows input such as -3.5.
                    Android.Text.InputTypes types = Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
                    Control.SetRawInputType(types);
                }
            }
            catch { }
        }
        protected override void OnDetachedFromWindow()
        {
            // With no element attached, base.OnDetachedFromWindow is not called.
            if (Element == null)
                return;

            base.OnDetachedFromWindow();
        }
    }
}
