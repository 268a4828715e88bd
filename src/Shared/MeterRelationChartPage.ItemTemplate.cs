/*
 * Defines the row layout for a list of consumption readings. Each row is a ViewCell holding a
 * three-column grid that shows the reading's month and year, its version number and its
 * consumption, all styled by the CaptionStyle resource. Bindings are by property name, so items
 * need ReadingTime, VersionNr and Consumption.
 */
using VELROREN.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Shared
{
	public partial class MeterRelationChartPage : ContentPage
	{
		private static DataTemplate CreateConsumptionItemTemplate()
		{
			// The lambda runs for each cell created, so rows never share views.
			return new DataTemplate(() =>
			{
				var grid = new Grid { Padding = new Thickness(15, 0, 15, 0) };
				// Star widths split the space inside the padding in the ratio 135:25:90, which is
				// 54%, 10% and 36%.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(135, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Star) });

				var readingTimeLabel = new Label();
				readingTimeLabel.SetBinding(Label.TextProperty, "ReadingTime", stringFormat: "{0:MMMM yyyy}");
				Grid.SetColumn(readingTimeLabel, 0);
				// A dynamic resource stays linked to its key, so replacing CaptionStyle at runtime
				// restyles existing rows.
				readingTimeLabel.SetDynamicResource(VisualElement.StyleProperty, "CaptionStyle");
				readingTimeLabel.VerticalTextAlignment = TextAlignment.Center;
				grid.Children.Add(readingTimeLabel);

				var versionLabel = new Label();
				versionLabel.SetBinding(Label.TextProperty, "VersionNr");
				Grid.SetColumn(versionLabel, 1);
				versionLabel.VerticalTextAlignment = TextAlignment.Center;
				versionLabel.SetDynamicResource(VisualElement.StyleProperty, "CaptionStyle");
				versionLabel.HorizontalTextAlignment = TextAlignment.Center;
				grid.Children.Add(versionLabel);

				var consumptionLabel = new Label();
				// "n2" adds group separators and two decimals, so 1234.5 shows as "1,234.50" in an
				// English culture.
				consumptionLabel.SetBinding(Label.TextProperty, "Consumption", stringFormat: "{0:n2}");
				Grid.SetColumn(consumptionLabel, 2);
				consumptionLabel.SetDynamicResource(VisualElement.StyleProperty, "CaptionStyle");
				consumptionLabel.VerticalTextAlignment = TextAlignment.Center;
				// Right-aligning keeps the decimal places lined up from row to row.
				consumptionLabel.HorizontalTextAlignment = TextAlignment.End;
				grid.Children.Add(consumptionLabel);

				return new ViewCell { View = grid };
			});
		}
	}
}
