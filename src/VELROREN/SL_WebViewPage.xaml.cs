/*
 * Shows the given file name or address in the page's web view.
 */
using System;
using Xamarin.Essentials;

namespace VELROREN

{
	public partial class WebViewPage : Xamarin.Forms.ContentPage
	{
		string _sPath = "";
		public WebViewPage(string fileName)
		{
			_sPath = fileName;
			InitializeComponent();
			webView.Uri = _sPath;
		}
	}
}
