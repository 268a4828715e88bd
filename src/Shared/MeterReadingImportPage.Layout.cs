/*
 * Builds the import page in code: separator and column pickers plus a row range, above a
 * horizontally scrolling grid with column headers A to J and two lists.
 */
using Xamarin.Forms;
using Plugin.CurrentActivity;
using Plugin.StoreReview;
using VELROREN.Controls;

namespace Shared
{
	public partial class MeterReadingImportPage : ContentPage
	{
		ToolbarItem abbImport;
		StackLayout PageLayout, stlRows;
		Grid grdSelection, grdMeterReadings, grdMeterReadingsHeader;
		Label lblTZ, lblColReadingTime, lblColMeterQuantity, lblRowsFrom, lblRowsTo;
		BindablePicker cboTZ, cboColReadingTime, cboColMeterQuantity;
		Entry txtRowsFrom, txtRowsTo;
		/// <summary>
		/// Both lists occupy the same grid row; only the unformatted list starts visible, with the
		/// split-row list hidden.
		/// </summary>
		ListView lstMeterReadingsUnformatted, lstMeterReadings;

		public MeterReadingImportPage()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);

			abbImport = new ToolbarItem
			{
				Text = "Importieren",
				Order = ToolbarItemOrder.Primary,
				Priority = 0
			};
			abbImport.Activated += abbImport_Click;
			ToolbarItems.Add(abbImport);

			PageLayout = new StackLayout();

			grdSelection = new Grid
			{
				Margin = new Thickness(15, 5, 15, 0)
			};
			for (int row = 0; row < 4; row++)
			{
				grdSelection.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}
			for (int column = 0; column < 5; column++)
			{
				grdSelection.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			}

			lblTZ = new Label
			{
				Text = "Spalten-Trennzeichen",
				Margin = new Thickness(0, 11, 0, 0)
			};
			lblTZ.SetDynamicResource(VisualElement.StyleProperty, "CaptionStyle");
			Grid.SetRow(lblTZ, 0);
			Grid.SetColumn(lblTZ, 0);
			grdSelection.Children.Add(lblTZ);

			cboTZ = new BindablePicker
			{
				Margin = new Thickness(0, 0, 10, 0),
				DisplayMember = "Title",
				ValueMember = "UniqueId"
			};
			cboTZ.SelectedIndexChanged += cboTZ_SelectionChanged;
			Grid.SetRow(cboTZ, 0);
			Grid.SetColumn(cboTZ, 1);
			grdSelection.Children.Add(cboTZ);

			lblColReadingTime = new Label
			{
				Text = "Spalte mit Ablesezeit",
				Margin = new Thickness(0, 11, 0, 0),
				IsVisible = false
			};
			lblColReadingTime.SetDynamicResource(VisualElement.StyleProperty, "CaptionStyle");
			Grid.SetRow(lblColReadingTime, 1);
			Grid.SetColumn(lblColReadingTime, 0);
			grdSelection.Children.Add(lblColReadingTime);

			cboColReadingTime = new BindablePicker
			{
				Margin = new Thickness(0, 0, 10, 0),
				DisplayMember = "Title",
				ValueMember = "UniqueId",
				IsVisible = false
			};
			cboColReadingTime.SelectedIndexChanged += cboColReadingTime_SelectionChanged;
			Grid.SetRow(cboColReadingTime, 1);
			Grid.SetColumn(cboColReadingTime, 1);
			grdSelection.Children.Add(cboColReadingTime);

			lblColMeterQuantity = new Label
			{
				Text = "Spalte mit Zählerstand",
				Margin = new Thickness(0, 11, 0, 0),
				IsVisible = false
			};
			lblColMeterQuantity.SetDynamicResource(VisualElement.StyleProperty, "CaptionStyle");
			Grid.SetRow(lblColMeterQuantity, 2);
			Grid.SetColumn(lblColMeterQuantity, 0);
			grdSelection.Children.Add(lblColMeterQuantity);

			cboColMeterQuantity = new BindablePicker
			{
				Margin = new Thickness(0, 0, 10, 0),
				DisplayMember = "Title",
				ValueMember = "UniqueId",
				IsVisible = false
			};
			cboColMeterQuantity.SelectedIndexChanged += cboColMeterQuantity_SelectionChanged;
			Grid.SetRow(cboColMeterQuantity, 2);
			Grid.SetColumn(cboColMeterQuantity, 1);
			grdSelection.Children.Add(cboColMeterQuantity);

			stlRows = new StackLayout
			{
				IsVisible = false,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Spacing = 5
			};
			Grid.SetRow(stlRows, 3);
			Grid.SetColumn(stlRows, 0);
			Grid.SetColumnSpan(stlRows, 3);

			lblRowsFrom = new Label
			{
				Text = "Zeile",
				LineBreakMode = LineBreakMode.NoWrap,
				Margin = new Thickness(0, 11, 0, 0)
			};
			lblRowsFrom.SetDynamicResource(VisualElement.StyleProperty, "CaptionStyle");
			stlRows.Children.Add(lblRowsFrom);

			txtRowsFrom = new Entry
			{
				Keyboard = Keyboard.Numeric,
				HorizontalTextAlignment = TextAlignment.End,
				WidthRequest = 75
			};
			stlRows.Children.Add(txtRowsFrom);

			lblRowsTo = new Label
			{
				Text = "bis",
				LineBreakMode = LineBreakMode.NoWrap,
				Margin = new Thickness(0, 11, 0, 0)
			};
			lblRowsTo.SetDynamicResource(VisualElement.StyleProperty, "CaptionStyle");
			stlRows.Children.Add(lblRowsTo);

			txtRowsTo = new Entry
			{
				Keyboard = Keyboard.Numeric,
				HorizontalTextAlignment = TextAlignment.End,
				WidthRequest = 75
			};
			stlRows.Children.Add(txtRowsTo);

			grdSelection.Children.Add(stlRows);
			PageLayout.Children.Add(grdSelection);

			var scrollView = new ScrollView
			{
				Orientation = ScrollOrientation.Horizontal
			};

			grdMeterReadings = new Grid
			{
				Margin = new Thickness(0)
			};
			grdMeterReadings.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grdMeterReadings.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			grdMeterReadingsHeader = new Grid
			{
				Margin = new Thickness(0, 10, 0, 0),
				IsVisible = false
			};
			Grid.SetRow(grdMeterReadingsHeader, 0);
			grdMeterReadingsHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
			for (int column = 0; column < 10; column++)
			{
				grdMeterReadingsHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
			}

			double headerFontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

			var rowNumberHeader = new Label
			{
				Text = "",
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = headerFontSize,
				Opacity = 0.65,
				HorizontalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(rowNumberHeader, 0);
			grdMeterReadingsHeader.Children.Add(rowNumberHeader);

			string[] columnLetters = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J" };
			for (int column = 0; column < columnLetters.Length; column++)
			{
				var columnHeader = new Label
				{
					Text = columnLetters[column],
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = headerFontSize,
					Opacity = 0.65
				};
				Grid.SetColumn(columnHeader, column + 1);
				grdMeterReadingsHeader.Children.Add(columnHeader);
			}

			grdMeterReadings.Children.Add(grdMeterReadingsHeader);

			lstMeterReadingsUnformatted = new ListView();
			Grid.SetRow(lstMeterReadingsUnformatted, 1);
			lstMeterReadingsUnformatted.ItemTemplate = CreateTextCellTemplate();
			grdMeterReadings.Children.Add(lstMeterReadingsUnformatted);

			lstMeterReadings = new ListView
			{
				IsVisible = false
			};
			Grid.SetRow(lstMeterReadings, 1);
			lstMeterReadings.ItemTemplate = CreateSplitRowTemplate();
			grdMeterReadings.Children.Add(lstMeterReadings);

			scrollView.Content = grdMeterReadings;
			PageLayout.Children.Add(scrollView);

			Content = PageLayout;
		}
	}
}
