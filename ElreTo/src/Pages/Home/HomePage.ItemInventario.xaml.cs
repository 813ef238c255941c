/*
 * Builds, in code, the view for one inventory entry: three labels bound to Descricao,
 * DescricaoLocalEstoque and DataHora, stacked inside a rounded frame, which sits in a grid and
 * then in an outer stack. A single tap on the entry raises Inventario_Tapped. Colors come from
 * dynamic resources.
 */
using Xamarin.Forms;

namespace ElreTo.Pages.Home
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Each call creates a new, separate view tree. The bindings resolve against whatever
        /// BindingContext the returned view receives, and that context flows down to every child.
        /// </summary>
        private object CriarItemInventario()
        {
            var tapInventario = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapInventario.Tapped += Inventario_Tapped;
            // The path "." binds CommandParameter to the binding context itself, so the tap
            // carries the bound item as its parameter.
            tapInventario.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var lblDescricao = new Label
            {
                Margin = new Thickness(0, 0, 0, 10),
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            lblDescricao.SetBinding(Label.TextProperty, "Descricao");
            // A dynamic resource re-reads the key when the resource dictionary changes, so the
            // text color follows runtime changes to SecondaryTextColor.
            lblDescricao.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");

            var lblLocalEstoque = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            lblLocalEstoque.SetBinding(Label.TextProperty, "DescricaoLocalEstoque");
            lblLocalEstoque.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");

            var lblDataHora = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // No StringFormat is set, so the label shows the value's default text conversion.
            lblDataHora.SetBinding(Label.TextProperty, "DataHora");
            lblDataHora.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");

            var conteudo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            conteudo.Children.Add(lblDescricao);
            conteudo.Children.Add(lblLocalEstoque);
            conteudo.Children.Add(lblDataHora);

            var frame = new Frame
            {
                CornerRadius = 10,
                Padding = new Thickness(10),
                Margin = new Thickness(0),
                HasShadow = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = conteudo
            };
            // The frame fills the grid, so the grid's PrimaryColor shows only behind the frame's
            // rounded corners.
            frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");

            // The top and right margins of 8 put space between this entry and its neighbours.
            var grid = new Grid
            {
                Margin = new Thickness(0, 8, 8, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.Children.Add(frame);

            var item = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The recognizer is on the outermost view, so the whole entry is the tap target.
            item.GestureRecognizers.Add(tapInventario);
            item.Children.Add(grid);

            return item;
        }
    }
}
