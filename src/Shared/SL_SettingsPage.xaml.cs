/*
 * Declares the settings screen as a Xamarin.Forms tabbed page with an empty constructor.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.CurrentActivity;

namespace Shared
{
	public partial class SettingsPage : Xamarin.Forms.TabbedPage
	{
		public SettingsPage()
		{
		}


	}
}
