/*
 * Shows one identifier's data as a tabbed page with a chart tab and an edit tab, both built from
 * the same identifier. Whenever the user lands on a disabled tab, the page jumps back to the last
 * tab that was enabled. Any exception is passed to AppGlobal.ErrorHandler instead of being thrown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using VELROREN;
using Shared.ViewModels;

namespace Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeterRelationPage : TabbedPage
    {
        /// <summary>
        /// Last enabled tab the user visited; it stays null until an enabled tab has been selected.
        /// </summary>
        Page _lastKnownPage = null;

        private string _sUniqueID = "";

        public MeterRelationPage(string sUniqueID, string sTitle)
        {
            try
            {
                _sUniqueID = sUniqueID;

                // The order of adding sets the tab order, so the chart is the first tab.
                this.Children.Add(new MeterRelationChartPage(_sUniqueID));
                this.Children.Add(new MeterRelationEditPage(_sUniqueID));

                this.Title = sTitle;

            }
            catch (Exception ex) 
            {
                AppGlobal.ErrorHandler(ex);
            }

        }

        protected override void OnCurrentPageChanged()
        {
            try
            {
                base.OnCurrentPageChanged();

                if (CurrentPage.IsEnabled)
                {
                    _lastKnownPage = CurrentPage;
                }
                else
                {
                    // Setting CurrentPage runs this handler again, and that pass takes the enabled
                    // branch as long as the restored tab is still enabled.
                    CurrentPage = _lastKnownPage;
                }

            }
            catch (Exception ex)
            {
                AppGlobal.ErrorHandler(ex);
            }
        }

    }
}
