/*
 * Builds the row template for listMercadorias entirely in code, so each bound item is shown as a
 * rounded card with a sent icon, its description and its quantity. The DataTemplate factory runs
 * once for each cell that is created, and every child is bound to properties of that item. Colours
 * come from dynamic resources, so a theme change in the resource dictionaries recolours cells that
 * already exist. The method only assigns the template, so it has to be called before the list can
 * show items in this style.
 */
using Xamarin.Forms;

namespace ElreTo.Pages.Home
{
    public partial class HomePage : ContentPage
    {
        protected void LoadCollectionViewStyle()
        {
            // The lambda gives each cell its own set of views, because views cannot be shared
            // between cells.
            listMercadorias.ItemTemplate = new DataTemplate(() => 
            {
                var iconSource = new FontImageSource
                {
                    FontFamily = "icons",
                    Glyph = (string)Application.Current.Resources["finalizar"],
                    Size = 96
                };
                iconSource.SetDynamicResource(FontImageSource.ColorProperty, "SecondaryTextColor");

                var sentImage = new Image 
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 40,
                    WidthRequest = 40,
                    Margin = new Thickness(0, 0, 10, 0),
                    Source = iconSource
                };
                // The check icon appears only while the item's FlagEnviado is true.
                sentImage.SetBinding(VisualElement.IsVisibleProperty, "FlagEnviado");

                var descriptionLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Descricao");
                descriptionLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");

                var quantityLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.End
                };
                // The format wraps the bound value, so a Qtd of 5 displays as "Quantidade: 5".
                quantityLabel.SetBinding(Label.TextProperty, new Binding("Qtd", stringFormat: "Quantidade: {0}"));
                quantityLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");

                var frame = new Frame
                {
                    Padding = 10,
                    CornerRadius = 10,
                    HasShadow = false,
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = 0,
                        Padding = 0,
                        Spacing = 0,
                        Children = 
                        {
                            sentImage,
                            new StackLayout
                            {
                                Margin = 0,
                                Padding = 0,
                                Spacing = 10,
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Children = 
                                {
                                    descriptionLabel,
                                    quantityLabel
                                }

                            }
                        }
                    }
                };
                // The card takes SecondaryColor while the wrapper below takes PrimaryColor, so the
                // two colours set the card apart from its surroundings.
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");

                // The 8-unit bottom padding leaves a strip of the PrimaryColor background under
                // each card, which works as the gap between rows.
                var background = new StackLayout
                {
                    Margin = 0,
                    Padding = new Thickness(0, 0, 0, 8),
                    Spacing = 0,
                    Children = 
                    {
                        frame
                    }
                };
                background.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");

                // A single star-sized row and column let the card fill the whole width and height
                // of the cell.
                return new ViewCell()
                {
                    View = new Grid
                    {
                        ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                        RowDefinitions = 
                        {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                        },
                        Children = 
                        {
                            background
                        }
                    }
                };
            });
        }
    }
}
