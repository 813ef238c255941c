/*
 * Switches the home screen to the inventory view with a two-stage animation, and rebinds the goods
 * list after resetting each item's colors. Both methods do their work on a background task but
 * send every view change back to the main thread.
 */
using ElreTo.Utils;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Home
{
    public partial class HomePage : ContentPage
    {
        async void AbrirInventario_Tapped(object sender, EventArgs e)
        {
            // TipoTela is set before any animation runs, so a second tap during the transition
            // returns here and does not restart it.
            if (TipoTela == Tela.Inventario)
                return;
            TipoTela = Tela.Inventario;
            Logger.AberturaPagina("HomePage -> Inventario");
            await Task.Run(async () =>
            {
                // Animations and view property changes must run on the main thread, so the work
                // goes back there from the background task.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    /// Troca este layout por este
                    await Task.WhenAll(new List<Task>()
                    {
                        BtnConfirmarPesquisa.TranslateTo(0, 150, 150, Easing.CubicIn),
                        BtnEnviar.TranslateTo(0, 150, 150, Easing.CubicIn),
                        FrmAuditoria.ColorTo(SecondaryColor, 150, Easing.CubicInOut)
                    });
                    // Puts the slid-out buttons back at zero offset, so a later switch does not
                    // start from 150 down.
                    BtnConfirmarPesquisa.TranslationX = 0;
                    BtnConfirmarPesquisa.TranslationY = 0;
                    BtnEnviar.TranslationX = 0;
                    BtnEnviar.TranslationY = 0;
                    GrdInventario.IsVisible = true;
                    GrdAuditoria.IsVisible = false;
                    GrdPesquisa.IsVisible = false;
                    BtnPesquisarAuditoria.IsVisible = false;
                    BtnScannerAuditoria.IsVisible = false;
                    // Starting the incoming buttons 100 down and the frame at 80% width lets the
                    // next animations slide them up and widen it to full size.
                    BtnEncerrados.TranslationY = 100;
                    BtnEnviarInventario.TranslationY = 100;
                    FrmInventario.ScaleX = 0.8;
                    await Task.WhenAll(new List<Task>()
                    {
                        BtnEncerrados.TranslateTo(0, 0, 150, Easing.CubicOut),
                        BtnEnviarInventario.TranslateTo(0, 0, 150, Easing.CubicOut),
                        FrmInventario.ColorTo(PrimaryColor, 150, Easing.CubicInOut),
                        FrmInventario.ScaleXTo(1, 150, Easing.CubicInOut)
                    });
                });
            });
        }

        async void RecarregarListView()
        {
            await Task.Run(() =>
            {
                // Resets every item to the default colors, which clears any earlier highlight.
                MercadoriaLista.ForEach(c => c.CorFundo = PrimaryColor);
                MercadoriaLista.ForEach(c => c.CorTexto = PrimaryTextColor);
                
                /// Contorna um problema do Android.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Setting null first makes the list rebind, because the same list instance
                        // is assigned again.
                        LtvMercadoria.ItemsSource = null;
                        LtvMercadoria.ItemsSource = MercadoriaLista;
                        LtvMercadoria.SelectedItem = null;
                        // First() throws on an empty list; the empty catch swallows that and any
                        // other error.
                        LtvMercadoria.ScrollTo(MercadoriaLista.First(), ScrollToPosition.MakeVisible, animate: false);
                    }
                    catch { }
                });
            });
        }
    }
}
