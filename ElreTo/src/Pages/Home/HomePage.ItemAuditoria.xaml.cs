/*
 * Builds, in code, the list item template for an audit of goods on the home page. Each item shows
 * the bound id and description, a bound label count, and three image buttons for print, edit and
 * delete. One helper makes every button: it passes the whole item as the command parameter,
 * attaches the given click handler, and takes its icon glyph from page resources, falling back to
 * application resources. Colors are set as dynamic resources, so a theme change also updates cells
 * that already exist.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Home
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// The lambda runs for each cell the list creates, so each item gets its own view tree and
        /// no views are shared between items.
        /// </summary>
        private DataTemplate CreateMercadoriaAuditoriaTemplate()
        {
            return new DataTemplate(() =>
            {
                var titulo = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                };
                titulo.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");

                // The spans put id and description in one label; id 7 with description "Caixa"
                // shows as "7 - Caixa".
                var spanId = new Span();
                spanId.SetBinding(Span.TextProperty, "IdMercadoriaVariacao");
                var spanDescricao = new Span();
                spanDescricao.SetBinding(Span.TextProperty, "Descricao");

                var texto = new FormattedString();
                texto.Spans.Add(spanId);
                texto.Spans.Add(new Span { Text = " - " });
                texto.Spans.Add(spanDescricao);
                titulo.FormattedText = texto;

                var cabecalho = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                cabecalho.Children.Add(titulo);

                var quantidade = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.End,
                    FontAttributes = FontAttributes.Bold
                };
                // The string format prefixes the count, so a QtdEtiquetas of 3 shows as "Qtd: 3".
                quantidade.SetBinding(Label.TextProperty, new Binding("QtdEtiquetas", stringFormat: "Qtd: {0}"));
                quantidade.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");

                var btnImprimir = CriarBotaoAcao("impressora", new Thickness(0, 0, 0, 0), BtnImprimir_Clicked);
                // Only the print button depends on ExibirImpressao; edit and delete are always
                // shown.
                btnImprimir.SetBinding(VisualElement.IsVisibleProperty, "ExibirImpressao");
                var btnEditar = CriarBotaoAcao("editar", new Thickness(0, 0, 0, 0), BtnEditar_Clicked);
                // The negative right margin pulls the last button 6 units toward the card's right
                // edge.
                var btnExcluir = CriarBotaoAcao("excluir", new Thickness(0, 0, -6, 0), BtnExcluir_Clicked);

                var botoes = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    Spacing = 0
                };
                botoes.Children.Add(btnImprimir);
                botoes.Children.Add(btnEditar);
                botoes.Children.Add(btnExcluir);

                var rodape = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                // The count expands to fill the row and the buttons stay right-aligned.
                rodape.Children.Add(quantidade);
                rodape.Children.Add(botoes);

                var conteudo = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0
                };
                conteudo.Children.Add(cabecalho);
                conteudo.Children.Add(rodape);

                // The frame draws the rounded card, and its bottom margin of 10 separates one item
                // from the next.
                var frame = new Frame
                {
                    CornerRadius = 10,
                    Padding = new Thickness(10, 10, 10, 5),
                    Margin = new Thickness(0, 0, 0, 10),
                    HasShadow = false,
                    Content = conteudo
                };
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");

                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                grid.Children.Add(frame);

                return grid;
            });
        }

        /// <summary>
        /// Each call creates a new 50x50 button, so handlers are attached once per created button
        /// and never shared.
        /// </summary>
        private ImageButton CriarBotaoAcao(string glyphKey, Thickness margin, EventHandler clicked)
        {
            var botao = new ImageButton
            {
                Margin = margin,
                Padding = new Thickness(10),
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 50,
                HeightRequest = 50
            };
            botao.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
            // The "." path binds the command parameter to the item itself, so a handler can read
            // the item from the sender.
            botao.SetBinding(ImageButton.CommandParameterProperty, ".");
            botao.Clicked += clicked;

            var icone = new FontImageSource
            {
                FontFamily = "icons",
                Glyph = (string)BuscarRecursoEstatico(glyphKey),
                Size = 96
            };
            icone.SetDynamicResource(FontImageSource.ColorProperty, "SecondaryTextColor");
            botao.Source = icone;

            return botao;
        }

        private object BuscarRecursoEstatico(string key)
        {
            // Page resources are checked first, so a page entry overrides an application entry
            // with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // The application dictionary indexer throws if the key is missing there as well.
            return Application.Current.Resources[key];
        }
    }
}
