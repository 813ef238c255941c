/*
 * Builds the row template for a list of goods: each cell shows a bold description on top, then the
 * barcode at the left and the price at the right. The cell background comes from the
 * "PrimaryColor" resource. The inner card background and all text colours come from each item's
 * CorFundo and CorTexto properties. A tap anywhere on the cell goes to LtvMercadoria_Tapped.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Home
{
	public partial class HomePage : ContentPage
	{
		private DataTemplate CreateMercadoriaItemTemplate()
		{
			// The factory runs once for every cell the list creates, so each cell gets its own
			// controls and its own tap recognizer, bound to that cell's item.
			return new DataTemplate(() =>
			{
				var container = new StackLayout
				{
					Padding = new Thickness(10, 8, 10, 0)
				};
				// A dynamic resource rather than a fixed colour, so changing "PrimaryColor" at run
				// time also recolours cells already shown.
				container.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");

				var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				tapGesture.Tapped += LtvMercadoria_Tapped;
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, ".");
				container.GestureRecognizers.Add(tapGesture);

				var frame = new Frame
				{
					CornerRadius = 10,
					Padding = new Thickness(10)
				};
				frame.SetBinding(VisualElement.BackgroundColorProperty, "CorFundo");

				// The Star column takes whatever width the Auto price column leaves, so a long
				// barcode gives way before the price does.
				var grid = new Grid
				{
					Margin = new Thickness(0),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					}
				};

				var lblDescricao = new Label
				{
					FontSize = 18,
					FontAttributes = FontAttributes.Bold
				};
				lblDescricao.SetBinding(Label.TextProperty, "Descricao");
				lblDescricao.SetBinding(Label.TextColorProperty, "CorTexto");
				Grid.SetRow(lblDescricao, 0);
				// Spanning both columns lets the description use the full width above the barcode
				// and price row.
				Grid.SetColumnSpan(lblDescricao, 2);
				grid.Children.Add(lblDescricao);

				var stkCodigoBarras = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					Spacing = 0
				};
				Grid.SetRow(stkCodigoBarras, 1);
				Grid.SetColumn(stkCodigoBarras, 0);

				var lblCodigoBarrasTitulo = new Label
				{
					Text = "Cod. Barras: ",
					FontSize = 12,
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.Start
				};
				lblCodigoBarrasTitulo.SetBinding(Label.TextColorProperty, "CorTexto");
				stkCodigoBarras.Children.Add(lblCodigoBarrasTitulo);

				var lblCodigoBarras = new Label
				{
					FontSize = 12,
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				lblCodigoBarras.SetBinding(Label.TextProperty, "CodigoBarras");
				lblCodigoBarras.SetBinding(Label.TextColorProperty, "CorTexto");
				stkCodigoBarras.Children.Add(lblCodigoBarras);

				grid.Children.Add(stkCodigoBarras);

				var stkPreco = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					Spacing = 0
				};
				Grid.SetRow(stkPreco, 1);
				Grid.SetColumn(stkPreco, 1);

				var lblPrecoTitulo = new Label
				{
					Text = "Preço: ",
					FontSize = 12,
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.End
				};
				lblPrecoTitulo.SetBinding(Label.TextColorProperty, "CorTexto");
				stkPreco.Children.Add(lblPrecoTitulo);

				var lblPreco = new Label
				{
					FontSize = 12,
					HorizontalOptions = LayoutOptions.End
				};
				// "N" follows the current culture with two decimals: 1234.5 shows as "R$ 1,234.50"
				// under en-US and "R$ 1.234,50" under pt-BR.
				lblPreco.SetBinding(Label.TextProperty, new Binding("ValPreco", stringFormat: "R$ {0:N}"));
				lblPreco.SetBinding(Label.TextColorProperty, "CorTexto");
				stkPreco.Children.Add(lblPreco);

				grid.Children.Add(stkPreco);

				frame.Content = grid;
				container.Children.Add(frame);

				return container;
			});
		}
	}
}
