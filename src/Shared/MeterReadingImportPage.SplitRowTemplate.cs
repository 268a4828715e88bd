/*
 * Builds a list-row template in which each row is a fixed-width table showing a row number
 * followed by ten text columns. CreateSplitRowTemplate returns a DataTemplate whose factory lambda
 * builds a ViewCell around an eleven-column Grid. Column 0 shows the item's RowNumber in a small,
 * dimmed, centred label, and columns 1 to 10 show Col01 through Col10. Every label uses the
 * platform's Micro font size so rows stay compact. Because all widths are absolute, a row is
 * always 20 + 10 × 60 = 620 units wide, whatever the screen size.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Shared
{
    public partial class MeterReadingImportPage : ContentPage
    {
        private DataTemplate CreateSplitRowTemplate()
        {
            // The lambda runs each time the list needs a new cell, so every cell gets its own Grid
            // and labels instead of sharing one set of controls.
            return new DataTemplate(() =>
			{
				var viewCell = new ViewCell();
				
                // The narrow first column holds only the row number. The other ten share one
                // width, so each value lines up under the same value in every other row.
                var column0 = new ColumnDefinition() { Width = new GridLength(20) };
				var column1 = new ColumnDefinition() { Width = new GridLength(60) };
				var column2 = new ColumnDefinition() { Width = new GridLength(60) };
				var column3 = new ColumnDefinition() { Width = new GridLength(60) };
				var column4 = new ColumnDefinition() { Width = new GridLength(60) };
				var column5 = new ColumnDefinition() { Width = new GridLength(60) };
				var column6 = new ColumnDefinition() { Width = new GridLength(60) };
				var column7 = new ColumnDefinition() { Width = new GridLength(60) };
				var column8 = new ColumnDefinition() { Width = new GridLength(60) };
				var column9 = new ColumnDefinition() { Width = new GridLength(60) };
				var column10 = new ColumnDefinition() { Width = new GridLength(60) };
                
                // Columns are added in index order, so the position in ColumnDefinitions is the
                // number that Grid.Column refers to below.
                var rowGrid = new Grid();
				rowGrid.ColumnDefinitions.Add(column0);
				rowGrid.ColumnDefinitions.Add(column1);
				rowGrid.ColumnDefinitions.Add(column2);
				rowGrid.ColumnDefinitions.Add(column3);
				rowGrid.ColumnDefinitions.Add(column4);
				rowGrid.ColumnDefinitions.Add(column5);
				rowGrid.ColumnDefinitions.Add(column6);
				rowGrid.ColumnDefinitions.Add(column7);
				rowGrid.ColumnDefinitions.Add(column8);
				rowGrid.ColumnDefinitions.Add(column9);
				rowGrid.ColumnDefinitions.Add(column10);

                // The Micro size is resolved per platform at run time, so the exact point size
                // varies between devices. It is read once per cell and reused for all eleven
                // labels.
                var microSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
				
                var label0 = new Label() { VerticalTextAlignment = TextAlignment.Center, Opacity = 0.65, HorizontalTextAlignment = TextAlignment.Center, FontSize = microSize };
				// Binding paths are resolved against the cell's binding context, which the list
				// sets to the item shown in that row.
				label0.SetBinding(Label.TextProperty, new Binding("RowNumber"));
				var label1 = new Label() { VerticalTextAlignment = TextAlignment.Center };
				// Labels 1 to 10 map one to one onto Col01 to Col10. A value only shows if these
				// two-digit names match the item's property names exactly.
				label1.SetBinding(Label.TextProperty, new Binding("Col01"));
				var label2 = new Label() { VerticalTextAlignment = TextAlignment.Center };
				label2.SetBinding(Label.TextProperty, new Binding("Col02"));
				var label3 = new Label() { VerticalTextAlignment = TextAlignment.Center };
				label3.SetBinding(Label.TextProperty, new Binding("Col03"));
				var label4 = new Label() { VerticalTextAlignment = TextAlignment.Center };
				label4.SetBinding(Label.TextProperty, new Binding("Col04"));
				var label5 = new Label() { VerticalTextAlignment = TextAlignment.Center };
				label5.SetBinding(Label.TextProperty, new Binding("Col05"));
				var label6 = new Label() { VerticalTextAlignment = TextAlignment.Center };
				label6.SetBinding(Label.TextProperty, new Binding("Col06"));
				var label7 = new Label() { VerticalTextAlignment = TextAlignment.Center };
				label7.SetBinding(Label.TextProperty, new Binding("Col07"));
				var label8 = new Label() { VerticalTextAlignment = TextAlignment.Center };
				label8.SetBinding(Label.TextProperty, new Binding("Col08"));
				var label9 = new Label() { VerticalTextAlignment = TextAlignment.Center };
				label9.SetBinding(Label.TextProperty, new Binding("Col09"));
				var label10 = new Label() { VerticalTextAlignment = TextAlignment.Center };
				label10.SetBinding(Label.TextProperty, new Binding("Col10"));
                
				// Grid.Column defaults to 0, so without these SetValue calls all eleven labels
				// would stack on top of each other in the first column.
				label0.SetValue(Grid.ColumnProperty, 0);
				label0.FontSize = microSize;
                label0.SetValue(VisualElement.OpacityProperty, 0.65);
                label0.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
				rowGrid.Children.Add(label0);
				label1.SetValue(Grid.ColumnProperty, 1);
				label1.FontSize = microSize;
				rowGrid.Children.Add(label1);
				label2.SetValue(Grid.ColumnProperty, 2);
				label2.FontSize = microSize;
				rowGrid.Children.Add(label2);
				label3.SetValue(Grid.ColumnProperty, 3);
				label3.FontSize = microSize;
				rowGrid.Children.Add(label3);
				label4.SetValue(Grid.ColumnProperty, 4);
				label4.FontSize = microSize;
				rowGrid.Children.Add(label4);
				label5.SetValue(Grid.ColumnProperty, 5);
				label5.FontSize = microSize;
				rowGrid.Children.Add(label5);
				label6.SetValue(Grid.ColumnProperty, 6);
				label6.FontSize = microSize;
				rowGrid.Children.Add(label6);
				label7.SetValue(Grid.ColumnProperty, 7);
				label7.FontSize = microSize;
				rowGrid.Children.Add(label7);
				label8.SetValue(Grid.ColumnProperty, 8);
				label8.FontSize = microSize;
				rowGrid.Children.Add(label8);
				label9.SetValue(Grid.ColumnProperty, 9);
				label9.FontSize = microSize;
				rowGrid.Children.Add(label9);
				label10.SetValue(Grid.ColumnProperty, 10);
				label10.FontSize = microSize;
				rowGrid.Children.Add(label10);
				
                // The grid is the cell's only content, and this ViewCell is what the list displays
                // for each item.
                viewCell.View = rowGrid;
                return viewCell;
			});
        }
    }
}
