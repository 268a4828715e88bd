/*
 * Holds only the data of a chart view: a Chart has a colour, a spacing and a collection of Series.
 * Each Series has its own colour, a Line or Bar type, a legend and an observable list of labelled
 * values. The Chart's three properties and a series' Color and Type are bindable, so bindings and
 * styles can set them; Points and Legend are plain properties.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace VELROREN.Controls
{
	/// <summary>
	/// Bar or line chart: bindable data only, the platform draws it.
	/// </summary>
	public class Chart : View
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Chart), Color.Default);
		public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(Chart), 0.0);
		/// <summary>
		/// The creator gives each Chart its own new SeriesCollection on first use, so charts never
		/// share one default list.
		/// </summary>
		public static readonly BindableProperty SeriesProperty = BindableProperty.Create(nameof(Series), typeof(SeriesCollection), typeof(Chart), null,
			defaultValueCreator: b => new SeriesCollection());

		public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
		public double Spacing { get { return (double)GetValue(SpacingProperty); } set { SetValue(SpacingProperty, value); } }
		public SeriesCollection Series { get { return (SeriesCollection)GetValue(SeriesProperty); } set { SetValue(SeriesProperty, value); } }
	}

	public enum ChartType { Line, Bar }

	public class Series : BindableObject
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Series), Color.Default);
		/// <summary>
		/// A series whose Type is never set counts as Bar.
		/// </summary>
		public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(ChartType), typeof(Series), ChartType.Bar);

		public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
		public ChartType Type { get { return (ChartType)GetValue(TypeProperty); } set { SetValue(TypeProperty, value); } }
		/// <summary>
		/// Assigning a new list raises no property change; only adding or removing points inside
		/// the collection notifies.
		/// </summary>
		public DataPointCollection Points { get; set; } = new DataPointCollection();
		public string Legend { get; set; }
	}

	public class SeriesCollection : ObservableCollection<Series> { }

	public class DataPointCollection : ObservableCollection<DataPoint> { }

	public class DataPoint
	{
		public DataPoint(string label, double value)
		{
			Label = label;
			Value = value;
		}
		public string Label { get; set; }
		public double Value { get; set; }
	}
}
