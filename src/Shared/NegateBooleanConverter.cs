using System;
using System.Globalization;
using Xamarin.Forms;

namespace Shared
{
	/// <summary>
	/// true becomes false and false becomes true (e.g. IsVisible for non-group rows).
	/// </summary>
	public class NegateBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}
	}
}
