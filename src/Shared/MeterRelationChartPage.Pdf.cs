/*
 * Builds a PDF for the meter chart page in one of two ways, chosen by whether the line chart is
 * visible. In chart mode it requires portrait orientation and storage permission, captures a
 * screenshot inverted below a computed Y, draws it onto a single PdfSharp page, blanks the top
 * area and writes title and subtitle there, saves it locally, tries to copy it to a public folder
 * and hands its URI to another app. In text mode it formats at most the 36 newest statistic
 * values, newest first, into fixed-width lines and passes them with a heading to the PDF helper.
 * Any exception thrown inside reaches AppGlobal.ErrorHandler.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Text.Format;
using Android.Widget;
using Java.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Plugin.CurrentActivity;
using VELROREN;
using VELROREN.Controls;
using Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using FileProvider = AndroidX.Core.Content.FileProvider;
using File = Java.IO.File;
using Path = System.IO.Path;

namespace Shared
{
    /// <summary>
    /// For every meter reading or statistic value page
    /// </summary>
    public partial class MeterRelationChartPage
    {
        /// <summary>
        /// Being async void, callers cannot await this method, so the outer catch is the only place
        /// its exceptions are handled.
        /// </summary>
        private async void CreatePDF(bool dummy = false, bool show = false)
        {
            try
            {
                var strTitle = Item.Title;

                //Nimm falls nicht vorhanden den übergeordenten Titel
                if (String.IsNullOrEmpty(strTitle))
                    strTitle = ((MeterRelationPage)Parent).Title;

                // If SelectedItem is not an ItemViewModel the cast throws and the outer catch
                // reports it.
                var strFilename = AppGlobal.FileNameLegal($"{strTitle} {((VELROREN.ViewModels.ItemViewModel)cboStatistic.SelectedItem).Title}");

                //Zeitleiste
                try
                {
                    // A failed lookup, for example an index of -1 when nothing is selected, is
                    // swallowed so the file name simply lacks that part.
                    if (dprMonth.IsVisible) strFilename += " " + dprMonth.Items[dprMonth.SelectedIndex];
                    if (dprYear.IsVisible) strFilename += " " + dprYear.Items[dprYear.SelectedIndex];
                }
                catch
                {
                    //Auswahl nicht möglich
                }

                // The heading is the file name without its extension, e.g. "Water Monthly" for
                // "Water Monthly.pdf".
                var strHeading = strFilename;
                strFilename += ".pdf";

                string[] arrList = null;

                bool bOpenExternally = false; // Open externally
                // Set before the early returns below, so it is already true when the landscape or
                // permission check ends the method.
                _bPdfIsCreated = true;

                if (LineChart.IsVisible)
                {       //Grafikausgabe, nur im Hochformat möglich

                    if (_bIsLandscape)
                    {
                        await mdlFunctions.MsgBox("PDF-Dateien für Verbrauchsdiagramme können nur im Hochformat erstellt werden", "", null, "MsgWarningPdfChartNotInLandscapeMode");
                        return;
                    }

                    //Prüfe Berechtigungen
                    if (!await AppGlobal.CheckAndRequestStorageWritePermission())
                        {   //Keine Berechtigungn zum Speichern vohanden 
                            return;
                        }

                    ScreenshotManager objScreenshotManager = new ScreenshotManager();

                    //Get screenshot of chart only without main menu
                    double dNavBarHeightRequest = 32;
                    if (_bIsTablet) dNavBarHeightRequest += 16;
                    // The inversion Y is screen pixels minus chart height minus the nav bar in
                    // pixels. For example, 2000 - 1200 - 32*3 = 704 on a phone with density 3. On
                    // a tablet the nav bar is 48*3 = 144.
                    byte[] sreenshot = await objScreenshotManager.CaptureAsync(bInvertBlackAndWhite: true, iInvertFromY: (int)(App.ScreenHeightPx - LineChart.HeightRequest - dNavBarHeightRequest * _fDisplayDensity));

                    // Wraps the PNG or JPEG screenshot bytes so XImage can read them.
                    var stream = new System.IO.MemoryStream(sreenshot, 0, sreenshot.Length);
                    PdfDocument pdfDocument = new PdfDocument();

                    //Create PDF-Page and copy the screenshot to it
                    var page = pdfDocument.AddPage();

                    XGraphics graph = XGraphics.FromPdfPage(page);
                    int iMarginTop = 25;    //Margin from top of PDF-Page

                    XImage image = XImage.FromStream(stream);
                    // The margin value is used as the x offset, so the image is inset by 25 on
                    // left and right, starts at the top edge and is 25 shorter than the page.
                    graph.DrawImage(image, iMarginTop, 0, page.Width - iMarginTop * 2, page.Height - iMarginTop); ;

                    //Write heading above chart
                    try
                    {
                        var headingfont = new XFont("sans-serif", 28, XFontStyleEx.Bold);

                        if (headingfont != null)
                        {
                            //"Blank out" all top part of PDF-Page
                            var brush = new XSolidBrush(XColors.White);
                            // Converts the screen area above PageLayout from pixels to page units,
                            // e.g. a 2000 px screen with a 600 dp layout at density 3 leaves 200
                            // px, which on an 842-unit page gives 84.2.
                            double dHeight = (App.ScreenHeightPx - PageLayout.Height * _fDisplayDensity) * ((double)page.Height / App.ScreenHeightPx);
                            graph.DrawRectangle(brush, 0, 0, page.Width, dHeight);

                            //Write actual title
                            graph.DrawString(Item.Title, headingfont, XBrushes.Black, new XRect(0, iMarginTop, (double)page.Width, 45), XStringFormats.Center);

                            //Write subtitle
                            headingfont = new XFont("sans-serif", 20, XFontStyleEx.Bold);
                            // The subtitle sits in a second 45-unit band directly below the title,
                            // starting at y = 70.
                            graph.DrawString(DefaultViewModel.Item.Subtitle, headingfont, XBrushes.Black, new XRect(0, (double)iMarginTop + 45, (double)page.Width, 45), XStringFormats.Center);

                        }
                    }
                    catch
                    {
                        //No Title available for that page
                    }

                    // Save the PDF to the storage drive
                    var dest = Path.Combine(AppGlobal.localFolder.FullName, strFilename);
                    // Written to the app's local folder first; the copy step below reads it from
                    // there by file name.
                    pdfDocument.Save(dest);

                    //Dispose...
                    try
                    {
                        // Disposal errors are ignored because the PDF has already been saved.
                        graph.Dispose();
                        pdfDocument.Dispose();
                        graph = null;
                        pdfDocument = null;
                        stream.Dispose();
                        stream = null;
                    }
                    catch { }

                    //Nach Internen Speicherort kopieren
                    var file = "";
                    // On success the out parameter holds the public path; otherwise the local file
                    // is shared instead.
                    if (AppGlobal.CopyToPublicDirectory(strFilename, out file))
                    {
                        var strMsg = mdlFunctions.Literal("Datei wurde erstellt und in Dokumente-Ordner kopiert: ((&01)).", "SYS_MsgInfoFileCreated", "", strFilename);
                        Toast.MakeText(Android.App.Application.Context, strMsg, ToastLength.Long).Show();
                    }
                    else {
                        file = dest;
                    }

                    //Open PDF externally or share it
                    Android.Net.Uri path;
                    if (BuildVersionCodes.N <= Build.VERSION.SdkInt)
                    {
                        path = FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", new File(file));
                    }
                    else
                    {
                        path = Android.Net.Uri.FromFile(new File(file));
                    }

                    if (bOpenExternally)
                    {
                        // Views the PDF in an external app; if no app handles PDFs, the exception
                        // is caught and only its stack trace is printed.
                        Intent intent = new Intent(Intent.ActionView);
                        intent.SetDataAndType(path, "application/pdf");
                        intent.SetFlags(ActivityFlags.NewTask);

                        try
                        {
                            CrossCurrentActivity.Current.Activity.StartActivity(intent);
                        }
                        catch (ActivityNotFoundException e)
                        {
                            e.PrintStackTrace();
                        }
                    }
                    else
                    {
                        try
                        {
                            // ACTION_SEND carries the file in EXTRA_STREAM, and the chooser lets
                            // the user pick the receiving app.
                            Intent intent2 = new Intent(Android.Content.Intent.ActionSend);
                            intent2.SetDataAndType(path, "application/pdf"); //Set Data
                            intent2.PutExtra(Intent.ExtraStream, path);
                            CrossCurrentActivity.Current.Activity.StartActivity(Intent.CreateChooser(intent2, "Send to"));

                        }
                        catch (ActivityNotFoundException e)
                        {
                            e.PrintStackTrace();
                        }
                    }

                }
                else
                {   //Textausgabe
                    var StatisticValues = DefaultViewModel.StatisticValues;
                    var lstResult = new List<string>();
                    string strRow = null;

                    // Without any values no PDF is created and no message is shown.
                    if (StatisticValues.Count == 0) return;
                    
                    PDF objPdf = new PDF();
                    ReadingItemViewModel objRowReading;
                    int iRowCount = StatisticValues.Count;
                    // The newest 36 values at the most, newest first.
                    if (iRowCount > 36) iRowCount = 36;
                    // Walks from the last index downwards, e.g. with 50 values iRow runs from 49
                    // to 14 (36 rows), and with 10 values from 9 to 0.
                    for (int iRow = StatisticValues.Count - 1; iRow >= StatisticValues.Count - iRowCount; iRow--)
                    {
                        objRowReading = StatisticValues[iRow];
                        var stMonthYear = objRowReading.ReadingTime.ToString($"MMMM yyyy");

                        // Builds four right-aligned columns of widths 20, 5, 22 and 18, i.e. 65
                        // characters when every value fits; a value longer than its column makes
                        // the String constructor receive a negative count and throw
                        // ArgumentOutOfRangeException, which the outer catch handles.
                        strRow = stMonthYear + new String(' ', 20 - stMonthYear.Length) + new String(' ', 5  - objRowReading.VersionNr.ToString().Length) + objRowReading.VersionNr.ToString() + new String(' ', 22 - objRowReading.MeterQuantity.ToString("N2").Length) + objRowReading.MeterQuantity.ToString("N2") + new String(' ', 18 - objRowReading.Consumption.ToString("N2").Length) + objRowReading.Consumption.ToString("N2");
                        // Rows wider than 96 characters are split into several lines by WrapText.
                        if (strRow.Length > 96) //DinA4 width
                        {
                            lstResult.AddRange(objPdf.WrapText(strRow, 96));
                        }
                        else
                        {
                            //Zeile hat nicht mehr als 96 Zeichen
                            lstResult.Add(strRow);
                        }

                    }


                    //Eine Zeile mit dem Titel
                    if (lstResult != null && lstResult.Count > 0)
                    {
                        // The heading and a blank line go before the rows, so the array has two
                        // more entries than there are data lines.
                        lstResult.Insert(0, strHeading);
                        lstResult.Insert(1, "");
                        arrList = lstResult.ToArray();
                        await objPdf.CreateFile(strFilename, arrList, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Handles errors from both branches, including those from the screenshot, saving
                // and CreateFile.
                AppGlobal.ErrorHandler(ex);
            }
        }
    }
}
