using System.CodeDom.Compiler;

namespace Shared
{
	partial class MeterReadingImportPage
	{
		/// <summary>
		/// Initializes the component.  All View members will be assigned to the appropriate Xaml objects.
		/// </summary>
		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void __InitComponentRuntime()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Shared.MeterReadingImportPage));
			abbImport = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ToolbarItem>(this, "abbImport");
			PageLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "PageLayout");
			grdSelection = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "grdSelection");
			lblTZ = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblTZ");
			cboTZ = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::VELROREN.Controls.BindablePicker>(this, "cboTZ");
			lblColReadingTime = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblColReadingTime");
			cboColReadingTime = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::VELROREN.Controls.BindablePicker>(this, "cboColReadingTime");
			lblColMeterQuantity = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblColMeterQuantity");
			cboColMeterQuantity = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::VELROREN.Controls.BindablePicker>(this, "cboColMeterQuantity");
			stlRows = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "stlRows");
			lblRowsFrom = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblRowsFrom");
			txtRowsFrom = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtRowsFrom");
			lblRowsTo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblRowsTo");
			txtRowsTo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtRowsTo");
			grdMeterReadings = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "grdMeterReadings");
			grdMeterReadingsHeader = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "grdMeterReadingsHeader");
			lstMeterReadingsUnformatted = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "lstMeterReadingsUnformatted");
			lstMeterReadings = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "lstMeterReadings");
		}

		/// <summary>
		/// Item template showing each entry as a text cell bound to the item itself.
		/// </summary>
		private static global::Xamarin.Forms.DataTemplate CreateTextCellTemplate()
		{
			return new global::Xamarin.Forms.DataTemplate(() =>
			{
				var cell = new global::Xamarin.Forms.TextCell();
				cell.SetBinding(global::Xamarin.Forms.TextCell.TextProperty, new global::Xamarin.Forms.Binding("."));
				return cell;
			});
		}
	}
}
