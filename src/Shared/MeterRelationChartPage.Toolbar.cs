/*
 * Click handler for the chart page that ignores its event arguments and calls CreatePDF.
 */
using System;
using Xamarin.Forms;



namespace Shared
{
    public partial class MeterRelationChartPage : ContentPage
    {

        private void abbCreatePDF_Click(object sender, EventArgs e)
        {
            CreatePDF();
        }
       
    }
}
