using Microsoft.AppCenter.Analytics;
using ElreTo.API;
using ElreTo.Business;
using ElreTo.Data;
using ElreTo.DataAccess.EF;
using ElreTo.InfraCross;
using ElreTo.Models;
using ElreTo.Pages.AjusteDeInventario;
using ElreTo.Pages.AplicarDocumento;
using ElreTo.Pages.ConferenciaEstoque;
using ElreTo.Pages.ConferenciaRomaneio;
using ElreTo.Pages.CriarDocumento;
using ElreTo.Pages.CriarVolume;
using ElreTo.Pages.DocumentoLogistica;
using ElreTo.Pages.Home;
using ElreTo.Pages.Inventario;
using ElreTo.Pages.LocacaoZeroGeral;
using ElreTo.Pages.MovimentacaoEstoque;
using ElreTo.Pages.TransferenciaEstoque;
using ElreTo.Shared;
using ElreTo.Shared.Helpers;
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            InitializeComponent();

            // Both lists are read once, here in the constructor, so they show the tasks as they
            // were when the page was built; current tasks load before earlier ones.
            CarregarNovosInventarios();

            CarregarInventariosAnteriores();
        }

        private void CarregarInventariosAnteriores()
        {
            var tarefasAnteriores = Conexao.Tarefa.GetTarefasAnteriores();

            // Each load builds a new collection and assigns it, replacing whatever ItemsSource the
            // list held before. An empty result leaves the list bound to an empty collection.
            var inventariosAnteriores = new ObservableCollection<TarefaItem>();

            foreach (var item in tarefasAnteriores)
                inventariosAnteriores.Add(item);

            // Only Add/Remove on this collection will update the list afterwards; reassigning the
            // variable will not.
            listInventariosAnteriores.ItemsSource = inventariosAnteriores;
        }

        private void CarregarNovosInventarios()
        {
            var tarefasAtuais = Conexao.Tarefa.GetTarefasAtuais();

            var inventariosAtuais = new ObservableCollection<TarefaItem>();

            foreach (var item in tarefasAtuais)
                inventariosAtuais.Add(item);

            listInventariosAtuais.ItemsSource = inventariosAtuais;
        }

        /// <summary>
        /// Builds one task card. Its labels bind to Descricao, DescricaoLocalEstoque and DataHora
        /// of the item's binding context.
        /// </summary>
        private object CriarItemInventario()
        {
            var tapInventario = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapInventario.Tapped += Inventario_Tapped;
            tapInventario.SetBinding(TapGestureRecognizer.CommandProperty, ".");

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
            // Dynamic resources are looked up by key, so the colour follows later changes to
            // "SecondaryTextColor" instead of being fixed when the card is built.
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
            frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");

            // The frame has a 10 corner radius and fills this grid, so the grid's "PrimaryColor"
            // background shows at the rounded corners.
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
            // The recognizer sits on the outermost layout so a tap anywhere on the card raises
            // Inventario_Tapped.
            item.GestureRecognizers.Add(tapInventario);
            item.Children.Add(grid);

            return item;
        }

        private void DocumentosAplicados_Tapped(object sender, EventArgs e)
        {
            var page = new CriarDocumentoPage();
            Navigation.PushAsync(page);
        }

        private async void Volumes_Tapped(object sender, EventArgs e)
        {
            // Rg.Plugins.Popup pages go on the popup stack and not the navigation stack, so the
            // home page stays underneath and is not popped by back navigation.
            await Navigation.PushPopupAsync(new PopupMovimentacaoVolumes());
        }

        private async void Ressuprimento_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new PopupMovimentacaoRessuprimento());
        }

        private async void Separacao_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new PopupMovimentacaoSeparacao());
        }

        private async void AlocacaoProducao_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new PopupMovimentacaoAlocacaoProducao());
        }

        private async void Lote_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new PopupMovimentacaoLoteCross());
        }

        private async void AlocacaoEspaco_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new PopupMovimentacaoAlocacaoEspaco());
        }

        /// <summary>
        /// The sender is not read, so every card opens the same task menu with no task passed to
        /// it. A new page is created on each tap.
        /// </summary>
        private void Inventario_Tapped(object sender, EventArgs e)
        {
            var page2 = new MenuTarefaPage();
            Navigation.PushAsync(page2);
        }

        private void AjusteInventario_Tapped(object sender, EventArgs e)
        {
            var page2 = new CriarDocumentoAjusteInventarioPage();
            Navigation.PushAsync(page2);
        }

        private async void ConferenciaEstoque_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new PopupConferenciaEstoque());
        }

        private void ConferenciaRomaneio_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ConferenciaRomaneioPage());
        }

        private void Documento_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ConsultarDocumentoPage());
        }

        private async void LocacaoZeroGeral_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new PopupLocacaoZeroGeral());
        }
        private async void AplicarDocumento_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new PopupAplicarDocumento());
        }
    }
}
