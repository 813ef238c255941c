/*
 * Shows log entries filtered by a date range, a type picker and optional search text, and copies a
 * tapped entry's text to the clipboard. The constructor, the picker and the search button all run
 * Pesquisar, which queries LogModel and rebinds the list. Both back paths pop the page through
 * Voltar.
 */
using ElreTo.Models;
using ElreTo.Pages.Comum;
using ElreTo.Utils;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Config
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogPage : ContentPage
    {
        public LogPage()
        {
            InitializeComponent();

            // Setting the picker may raise SelectedIndexChanged and search once before the
            // explicit call below.
            pckTipo.SelectedItem = "Todos";
            etrPesquisa.Text = "";
            Pesquisar();
        }

        private void pckTipo_SelectedIndexChanged(object sender, EventArgs e)
        {
            Pesquisar();
        }

        private void Pesquisar_Clicked(object sender, EventArgs ea)
        {
            Pesquisar();
        }

        private async void Pesquisar()
        {
            // An inverted range shows an error and leaves the current list unchanged.
            if (dpInicio.Date > dpFim.Date)
            {
                await MensagemHelper.ExibirMensagem(this, MensagemHelper.DATA_INICIAL_MAIOR_QUE_FINAL, MensagemHelper.TITULO_DATA_INVALIDA, "Ok", "", AlertLevel.Error);
                return;
            }

            // Null or empty text takes the query without a search term.
            if (!string.IsNullOrEmpty(etrPesquisa.Text))
                ltvLog.ItemsSource = LogModel.GetLogListaPesquisa(dpInicio.Date, dpFim.Date, etrPesquisa.Text, Convert.ToString(pckTipo.SelectedItem));
            else
                ltvLog.ItemsSource = LogModel.GetLogLista(dpInicio.Date, dpFim.Date, Convert.ToString(pckTipo.SelectedItem));
        }

        private async void Log_Tapped(object sender, EventArgs e)
        {
            // The tapped Frame's first gesture recognizer carries the LogModel; a null parameter
            // ignores the tap.
            if ((((Frame)sender).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter == null) return;

            var log = (LogModel)(((Frame)sender).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter;

            // True only when "Copiar log" is chosen.
            var resposta = await MensagemHelper.ExibirMensagem(this, log.Texto, log.Objeto, "Copiar log", "Voltar", AlertLevel.None);
            if (resposta)
            {
                await Clipboard.SetTextAsync(log.Texto);
                ToastHelper.Show(this, "Log copiado com sucesso!", 2000);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Voltar();
            // Returning true suppresses default back handling so navigation goes through Voltar.
            return true;
        }

        private void BtnVoltar_Clicked(object sender, EventArgs e)
        {
            Voltar();
        }

        private async void Voltar()
        {
            await Navigation.PopAsync();
        }
    }
}
