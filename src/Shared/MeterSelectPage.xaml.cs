/*
 * Shows a modal list bound to the app's shared view model and returns the user's choice. Picking
 * an item stores its UniqueId, pops the page and then completes PageClosedTask; the cancel image
 * pops and completes the task without storing an id. A caller can await PageClosedTask and then
 * read SelectedUniqueId.
 */
using System;
using VELROREN;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VELROREN.ViewModels;

namespace  Shared {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MeterSelectPage : ContentPage {
		/// <summary>
		/// Empty until an item is selected; read it only after PageClosedTask completes.
		/// </summary>
		public string SelectedUniqueId = "";

		//Wird bei PopModalAsync des ContentPages aufgerufen
		public Task PageClosedTask
		{
			get { return tcs.Task; }
		}
		TaskCompletionSource<bool> tcs { get; set; }

		public MeterSelectPage() {
			try {
				// Created before InitializeComponent, so PageClosedTask exists even if later setup
				// throws.
				tcs = new TaskCompletionSource<bool>();

				InitializeComponent();

				lblTitle.Text = mdlFunctions.Literal("Meter", "lblMeter.Text");

				BindingContext = App.ViewModel;
			} catch (Exception ex) {
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		protected override void OnAppearing() {
			base.OnAppearing();
			try {
				// Black at half opacity behind the title row.
				Color col = new Color(0, 0, 0, 0.5);
				grdTitle.BackgroundColor = col;
			} catch (Exception ex) {
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		/// <summary>
		/// Clearing the selection lets the same row be picked again. It also raises ItemSelected
		/// with a null item.
		/// </summary>
		void Handle_ItemTapped(object sender, ItemTappedEventArgs e) {
			//Deselect Item
			((ListView)sender).SelectedItem = null;
		}

		async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
			try {
				// A null item comes from the deselection in Handle_ItemTapped and is ignored.
				if (e.SelectedItem == null)
					return;

				SelectedUniqueId = ((ItemViewModel)e.SelectedItem).UniqueId;

				await Navigation.PopModalAsync();

				// PageClosedTask completes after the page is popped, here and on cancel.
				tcs.SetResult(true);
			} catch (Exception ex) {
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

		private async void imgCancelTapped(object sender, EventArgs args) {
			try {
				await Navigation.PopModalAsync();
				// SelectedUniqueId stays empty, so the caller sees that nothing was picked.
				tcs.SetResult(true);
			} catch (Exception ex) {
				AppGlobal.ErrorHandler(ex, "", true, true);
			}
		}

	}
}
