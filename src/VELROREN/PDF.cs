using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Plugin.CurrentActivity;

namespace VELROREN
{
	/// <summary>
	/// Text report: writes lines (the first one as heading) to PDF pages, saves the file in the
	/// local folder, copies it to the public documents folder and opens or shares it.
	/// </summary>
	public class PDF
	{
		/// <summary>
		/// Splits a line into pieces of at most iWidth characters.
		/// </summary>
		public IEnumerable<string> WrapText(string sText, int iWidth)
		{
			for (int i = 0; i < sText.Length; i += iWidth)
			{
				yield return sText.Substring(i, Math.Min(iWidth, sText.Length - i));
			}
		}

		/// <summary>
		/// Font codes: F6 is the fixed-width body font (columns are padded with spaces), all others sans-serif.
		/// </summary>
		private static string FontName(string sFont)
		{
			return sFont == "F6" ? "monospace" : "sans-serif";
		}

		/// <summary>
		/// iLeft and iTop are PDF coordinates (from the bottom left); the text ends at the same
		/// distance from the bottom as it starts from the top, then a new page follows.
		/// </summary>
		public Task CreateFile(string sFileName, string[] sLines, bool bOpenDocument,
		                       string sFontBody = "F6", int iSizeBody = 12, int iLineHeightBody = 18,
		                       string sFontHead = "F0", int iSizeHead = 20, int iLineHeightHead = 32,
		                       int iLeft = 56, int iTop = 760)
		{
			PdfDocument oDocument = new PdfDocument();
			XFont xfontHead = new XFont(FontName(sFontHead), iSizeHead, XFontStyleEx.Bold);
			XFont xfontBody = new XFont(FontName(sFontBody), iSizeBody, XFontStyleEx.Regular);
			XGraphics oGraphics = null;
			double dY = 0;
			double dYMax = 0;

			for (int i = 0; i < sLines.Length; i++)
			{
				int iLineHeight = (i == 0) ? iLineHeightHead : iLineHeightBody;
				if (oGraphics == null || dY + iLineHeight > dYMax)
				{
					oGraphics?.Dispose();
					PdfPage oPage = oDocument.AddPage();
					oGraphics = XGraphics.FromPdfPage(oPage);
					dY = oPage.Height.Point - iTop;
					dYMax = iTop;
				}
				if (sLines[i].Length > 0)
				{
					oGraphics.DrawString(sLines[i], (i == 0) ? xfontHead : xfontBody, XBrushes.Black, new XRect(iLeft, dY, oGraphics.PageSize.Width - iLeft, iLineHeight), XStringFormats.TopLeft);
				}
				dY += iLineHeight;
			}
			oGraphics?.Dispose();

			string sLocalFileName = Path.Combine(AppGlobal.localFolder.FullName, sFileName);
			oDocument.Save(sLocalFileName);
			oDocument.Dispose();

			string sFileName_FullName = "";
			if (AppGlobal.CopyToPublicDirectory(sFileName, out sFileName_FullName))
			{
				Android.Widget.Toast.MakeText(Android.App.Application.Context, mdlFunctions.Literal("Datei wurde erstellt und in Dokumente-Ordner kopiert: ((&01)).", "SYS_MsgInfoFileCreated", "", new string[] { sFileName }), Android.Widget.ToastLength.Long).Show();
			}
			else
			{
				sFileName_FullName = sLocalFileName;
			}

			Android.Net.Uri sPdfFileUri;
			if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
			{
				sPdfFileUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", new Java.IO.File(sFileName_FullName));
			}
			else sPdfFileUri = Android.Net.Uri.FromFile(new Java.IO.File(sFileName_FullName));

			try
			{
				if (bOpenDocument)
				{
					Android.Content.Intent sIntentOpenPdf = new Android.Content.Intent(Android.Content.Intent.ActionView);
					sIntentOpenPdf.SetDataAndType(sPdfFileUri, "application/pdf");
					sIntentOpenPdf.SetFlags(Android.Content.ActivityFlags.NewTask);
					CrossCurrentActivity.Current.Activity.StartActivity(sIntentOpenPdf);
				}
				else
				{
					Android.Content.Intent sIntentSharePdf = new Android.Content.Intent(Android.Content.Intent.ActionSend);
					sIntentSharePdf.SetDataAndType(sPdfFileUri, "application/pdf");
					sIntentSharePdf.PutExtra(Android.Content.Intent.ExtraStream, sPdfFileUri);
					CrossCurrentActivity.Current.Activity.StartActivity(Android.Content.Intent.CreateChooser(sIntentSharePdf, "Send to"));
				}
			}
			catch (Android.Content.ActivityNotFoundException ex)
			{
				ex.PrintStackTrace();
			}

			return Task.CompletedTask;
		}
	}
}
