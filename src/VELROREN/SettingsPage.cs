/*
 * Builds the tabbed settings dialog, with an options tab and an info tab, under a localized title.
 */
using System;
using Xamarin.Forms;

namespace VELROREN
{
	//***********************************************************************
	/// <summary>
	/// der Settings-Dialog
	/// </summary>
	//***********************************************************************
	public class SettingsPage : TabbedPage
	{
		public SettingsPage()
		{
			try
			{
				Title = mdlFunctions.Literal("Settings", "SYS_LitSettings");

				Children.Add(new OptionsPage());
				Children.Add(new InfoPage());
			}
			catch (System.Exception ex)
			{
				// Errors while building go to the shared handler, which can leave the page partly
				// filled.
				AppGlobal.ErrorHandler(ex);
			}
		}
	}
}
