namespace Shared
{
	partial class MeterReadingImportPage
	{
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
