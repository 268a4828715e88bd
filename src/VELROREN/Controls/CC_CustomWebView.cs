/*
 * Shows a local file inside a web view through the pdf.js viewer page in the app's assets.
 * CustomWebView carries the file path as the bindable Uri. When an element attaches, the renderer
 * points its native WebView at the viewer page and passes that path as the file query parameter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Webkit;
using Java.Net;
using Net = System.Net;
using WebView = Xamarin.Forms.WebView;

[assembly: ExportRenderer(typeof(VELROREN.Controls.CustomWebView), typeof(VELROREN.Controls.CustomWebViewRenderer))]
namespace VELROREN.Controls
{
    public class CustomWebView : WebView
    {
        /// <summary>
        /// Defaults to null; the renderer reads it only once, when the element attaches, so it
        /// should be set before then.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string), 
            declaringType: typeof(CustomWebView), 
            defaultValue: default(string)); 

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }

    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer() { }

        public CustomWebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                var customWebView = Element as CustomWebView;

                // The viewer page is itself loaded from a file URL, and this setting lets it read
                // the target file from another file URL.
                Control.Settings.AllowUniversalAccessFromFileURLs = true;
                Control.LoadUrl($"file:///android_asset/pdfjs/web/viewer.html?file={string.Format("file://{0}", Net.WebUtility.UrlEncode(customWebView.Uri))}");
            }
        }
    }
}
