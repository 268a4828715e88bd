using System;
using VELROREN;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VELROREN.ViewModels;

namespace Shared
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MeterRelationsPage : ContentPage
	{
		public MeterRelationsPage()
		{
			// Any failure while building the page or fetching the literal is swallowed silently,
			// so the page can appear without a title.
			try
			{
				InitializeComponent();
				Title = mdlFunctions.Literal("Relations", "LitRelations");
			}
			catch { }
		}

		protected override async void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				// Data is loaded only when the shared view model reports it is not loaded yet, and
				// the list is bound after loading completes.
				if (!App.ViewModel.IsDataLoaded)
				{
					await App.ViewModel.LoadData();
				}

				this.ItemsListView.ItemsSource = App.ViewModel.Relations;
			}
			catch (Exception exc)
			{
				AppGlobal.ErrorHandler(exc);
			}
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			try
			{
				var item = args.SelectedItem as ItemViewModel;
				if (item != null)
				{
					await Navigation.PushAsync(new MeterRelationPage(item.UniqueId, item.Title));
					// Clearing the selection lets the same row be tapped again later, and the
					// resulting null selection event is ignored by the check above.
					ItemsListView.SelectedItem = null;
					BindingContext = null;
				}
			}
			catch (Exception exc)
			{
				AppGlobal.ErrorHandler(exc);
			}
		}

		async void abbNew_Click(object sender, EventArgs e)
		{
			try
			{
				// The edit page is opened with an empty id.
				await Navigation.PushAsync(new MeterRelationEditPage(""));
				BindingContext = null;
			}
			catch (Exception exc)
			{
				AppGlobal.ErrorHandler(exc);
			}
		}
	}
}
