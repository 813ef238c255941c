/*
 * Switches the home page between its inventory and audit panels using short animations. Each
 * method runs the same three phases. First, the outgoing buttons slide down while the outgoing
 * frame fades to SecondaryColor. Next, the slid buttons snap back to zero translation and the
 * grids and audit buttons swap visibility. Last, the incoming controls start offset or narrowed
 * and animate to rest as the incoming frame turns PrimaryColor. The MainThread variants wrap this
 * sequence in Device.InvokeOnMainThreadAsync so it can be awaited from any thread. The others
 * touch views directly, so they must run on the UI thread.
 */
using Lottie.Forms;
using Newtonsoft.Json;
using ElreTo.Models;
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Services;
using System;
using System.Data.Common;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace ElreTo.Pages.Home
{
    public partial class HomePage : ContentPage
    {

        /// <summary>
        /// Shows the audit panel. The whole sequence is marshalled onto the UI thread, and the
        /// returned task completes only after the final animations finish.
        /// </summary>
        private async Task ExibirAuditoriaMainThread()
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // TranslateTo(0, 150, 150) moves each button 150 units down over 150 ms. All three
                // animations run together and are awaited before any visibility changes, so the
                // panel swap happens only after the exit motion ends.
                await Task.WhenAll(
                                            BtnConfirmarPesquisa.TranslateTo(0, 150, 150, Easing.CubicIn),
                                            BtnEncerrados.TranslateTo(0, 150, 150, Easing.CubicIn),
                                            FrmInventario.ColorTo(SecondaryColor, 150, Easing.CubicInOut));

                // Translation is reset after the exit so these buttons sit at their resting
                // position the next time they are shown, instead of staying 150 units down.
                BtnConfirmarPesquisa.TranslationX = 0;
                BtnConfirmarPesquisa.TranslationY = 0;

                BtnEncerrados.TranslationX = 0;
                BtnEncerrados.TranslationY = 0;
                GrdInventario.IsVisible = false;
                GrdAuditoria.IsVisible = true;
                GrdPesquisa.IsVisible = false;
                BtnPesquisarAuditoria.IsVisible = true;
                BtnScannerAuditoria.IsVisible = true;

                // BtnEnviar starts 100 units below its place and the frame at 80% width, so the
                // following animations slide the button up and stretch the frame back to full
                // width.
                BtnEnviar.TranslationY = 100;
                FrmAuditoria.ScaleX = 0.8;
                await Task.WhenAll(
                    BtnEnviar.TranslateTo(0, 0, 150, Easing.CubicOut),
                    FrmAuditoria.ColorTo(PrimaryColor, 150, Easing.CubicInOut),
                    FrmAuditoria.ScaleXTo(1, 150, Easing.CubicInOut));
            });
        }

        /// <summary>
        /// Same steps as ExibirAuditoriaMainThread without the main-thread dispatch, so it must be
        /// called from the UI thread.
        /// </summary>
        private async Task ExibirAuditoria()
        {
            await Task.WhenAll(
                                        BtnConfirmarPesquisa.TranslateTo(0, 150, 150, Easing.CubicIn),
                                        BtnEncerrados.TranslateTo(0, 150, 150, Easing.CubicIn),
                                        FrmInventario.ColorTo(SecondaryColor, 150, Easing.CubicInOut));

            BtnConfirmarPesquisa.TranslationX = 0;
            BtnConfirmarPesquisa.TranslationY = 0;

            BtnEncerrados.TranslationX = 0;
            BtnEncerrados.TranslationY = 0;
            GrdInventario.IsVisible = false;
            GrdAuditoria.IsVisible = true;
            GrdPesquisa.IsVisible = false;
            BtnPesquisarAuditoria.IsVisible = true;
            BtnScannerAuditoria.IsVisible = true;

            BtnEnviar.TranslationY = 100;
            FrmAuditoria.ScaleX = 0.8;
            await Task.WhenAll(
                BtnEnviar.TranslateTo(0, 0, 150, Easing.CubicOut),
                FrmAuditoria.ColorTo(PrimaryColor, 150, Easing.CubicInOut),
                FrmAuditoria.ScaleXTo(1, 150, Easing.CubicInOut));
        }

        /// <summary>
        /// Shows the inventory panel, mirroring the audit sequence. BtnEnviar slides out and
        /// FrmAuditoria fades, the audit search and scanner buttons are hidden, and both inventory
        /// buttons plus FrmInventario animate in.
        /// </summary>
        private async Task ExibirInventarioMainThread()
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await Task.WhenAll(
                                            BtnConfirmarPesquisa.TranslateTo(0, 150, 150, Easing.CubicIn),
                                            BtnEnviar.TranslateTo(0, 150, 150, Easing.CubicIn),
                                            FrmAuditoria.ColorTo(SecondaryColor, 150, Easing.CubicInOut));

                BtnConfirmarPesquisa.TranslationX = 0;
                BtnConfirmarPesquisa.TranslationY = 0;

                BtnEnviar.TranslationX = 0;
                BtnEnviar.TranslationY = 0;
                GrdInventario.IsVisible = true;
                GrdAuditoria.IsVisible = false;
                GrdPesquisa.IsVisible = false;
                BtnPesquisarAuditoria.IsVisible = false;
                BtnScannerAuditoria.IsVisible = false;

                // Both inventory buttons start 100 units down and rise together while the frame
                // widens from 0.8 to 1.
                BtnEncerrados.TranslationY = 100;
                BtnEnviarInventario.TranslationY = 100;
                FrmInventario.ScaleX = 0.8;
                await Task.WhenAll(
                    BtnEncerrados.TranslateTo(0, 0, 150, Easing.CubicOut),
                    BtnEnviarInventario.TranslateTo(0, 0, 150, Easing.CubicOut),
                    FrmInventario.ColorTo(PrimaryColor, 150, Easing.CubicInOut),
                    FrmInventario.ScaleXTo(1, 150, Easing.CubicInOut));
            });
        }

        /// <summary>
        /// Runs the same transition to the inventory panel as ExibirInventarioMainThread, but
        /// directly on the calling thread, which must therefore be the UI thread.
        /// </summary>
        private async Task RetAuditoriaScanner(object retorno)
        {
            await Task.WhenAll(
                                        BtnConfirmarPesquisa.TranslateTo(0, 150, 150, Easing.CubicIn),
                                        BtnEnviar.TranslateTo(0, 150, 150, Easing.CubicIn),
                                        FrmAuditoria.ColorTo(SecondaryColor, 150, Easing.CubicInOut));

            BtnConfirmarPesquisa.TranslationX = 0;
            BtnConfirmarPesquisa.TranslationY = 0;
           
            BtnEnviar.TranslationX = 0;
            BtnEnviar.TranslationY = 0;
            GrdInventario.IsVisible = true;
             GrdAuditoria.IsVisible = false;
              GrdPesquisa.IsVisible = false;
            BtnPesquisarAuditoria.IsVisible = false;
            BtnScannerAuditoria.IsVisible = false;

            BtnEncerrados.TranslationY = 100;
            BtnEnviarInventario.TranslationY = 100;
            FrmInventario.ScaleX = 0.8;
             // The returned task completes when the entrance animations end, so a caller awaiting
             // it sees the inventory panel fully settled.
             await Task.WhenAll(
                BtnEncerrados.TranslateTo(0, 0, 150, Easing.CubicOut),
                BtnEnviarInventario.TranslateTo(0, 0, 150, Easing.CubicOut),
                FrmInventario.ColorTo(PrimaryColor, 150, Easing.CubicInOut),
                FrmInventario.ScaleXTo(1, 150, Easing.CubicInOut));
        }
    }
}
