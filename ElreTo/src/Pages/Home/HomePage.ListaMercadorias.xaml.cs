/*
 * Partial HomePage code that loads the company's merchandise into LtvMercadoria, filters it from
 * the search entry, and handles string values passed to Instance_OnPopupStackChanged.
 * MercadoriaLista holds the full list loaded by PesquisarMercadoria, and the filter and refresh
 * methods build the list view from it. On the inventory screen, an incoming value is looked up
 * with MercadoriaModel.GetByCodigoBarras and recorded as a MercadoriaInventario row, either
 * directly in fast mode or through InventarioLancamentoPopup. The IsScanning flag makes values
 * handled one at a time.
 */
using Newtonsoft.Json;
using ElreTo.Models;
using ElreTo.Pages.Inventario;
using ElreTo.Utils;
using ElreTo.Utils.Extensions;
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace ElreTo.Pages.Home
{
    public partial class HomePage : ContentPage
    {
        private void PesquisarMercadoria()
        {
            // Reloads the whole list for ConfigSistema.IdEmpresa and gives every item the primary
            // background and text colors.
            MercadoriaLista = MercadoriaModel.Get(ConfigSistema.IdEmpresa);
            MercadoriaLista.ForEach(x => x.CorFundo = (System.Drawing.Color)PrimaryColor);
            MercadoriaLista.ForEach(x => x.CorTexto = (System.Drawing.Color)PrimaryTextColor);
            // The assignment goes through the main thread, so this method can be called from a
            // background thread.
            Device.BeginInvokeOnMainThread(() => { LtvMercadoria.ItemsSource = MercadoriaLista; LtvMercadoria.SelectedItem = null; });
        }

        private void RefreshListaMercadoria()
        {
            LtvMercadoria.ItemsSource = MercadoriaLista;
            LtvMercadoria.SelectedItem = null;
        }

        private async void Instance_OnPopupStackChanged(Application sender, string valor)
        {
            // On the Home screen the value is used only while no popup is open. It is passed to
            // PesquisarAuditoria after ToNumbers.
            if (TipoTela == Tela.Home && !PopupNavigation.Instance.PopupStack.Any())
            {
                valor = valor.ToNumbers();
                PesquisarAuditoria(valor);
            }
            else if (TipoTela == Tela.Inventario && BtnVoltarInventario.IsVisible)
            {
                // Drops the value if a popup is open, if it is empty, or if an earlier value is
                // still being handled. IsScanning stays true until the 500 ms delay on each path
                // has passed, so values that arrive sooner are ignored.
                if (PopupNavigation.Instance.PopupStack.Any() || string.IsNullOrEmpty(valor) || IsScanning) return;
                IsScanning = true;
                BtnFocoScanner.Focus();
                valor = valor.ToNumbers();
                var ListaMercadoria = MercadoriaModel.GetByCodigoBarras(ConfigSistema.IdEmpresa, ConfigSistema.FlagDigitoVerificador, valor);
                if (ListaMercadoria != null && ListaMercadoria.Any())
                {
                    // When several items match, only the first is counted.
                    var mercadoria = ListaMercadoria.First();
                    // Reuses the row for the same company, inventory, current count, item and
                    // variation if it exists. Otherwise it builds a new row with Qtd 0 and the
                    // next sequence number, so repeated values add to one row instead of creating
                    // new ones.
                    var item = MercadoriaInventario.GetMercadoria(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual, mercadoria.IdMercadoria, mercadoria.IdMercadoriaVariacao) ??
                                    new MercadoriaInventario()
                                    {
                                        IdEmpresa = mercadoria.IdEmpresa,
                                        IdInventario = Inventario.Id,
                                        IdContagem = Inventario.ContagemAtual,
                                        IdUsuario = ConfigSistema.IdUsuario,
                                        IdMercadoria = mercadoria.IdMercadoria,
                                        IdMercadoriaVariacao = mercadoria.IdMercadoriaVariacao,
                                        Descricao = mercadoria.Descricao,
                                        IdSequencia = MercadoriaInventario.GetNextIdSequencia(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual),
                                        CodigoBarras = mercadoria.CodigoBarras,
                                        Qtd = 0,
                                        FlagExcluido = false
                                    };

                    // In fast mode each value adds one unit with no prompt. For example, a row at
                    // Qtd 2 becomes 3, is saved with FlagEnviado false, and the toast shows it
                    // with three decimals ("N3").
                    if (CbxModoRapido.IsChecked)
                    {
                        item.Qtd += 1;
                        item.DataHora = DateTime.Now;
                        item.FlagEnviado = false;
                        SQLiteHelper.InsertOrReplace(item);
                        AudioBeep.Play();
                        Vibration.Vibrate();
                        ExibirToast(item.Descricao ?? "", "Qtd: " + item.Qtd.ToString("N3"));
                        CarregarMercadoriasInventario();
                        // The delay keeps IsScanning set so that a value repeated right away is
                        // not counted twice.
                        await Task.Delay(500);
                        IsScanning = false;
                        return;
                    }
                    else
                    {
                        // Otherwise the quantity is entered through InventarioLancamentoPopup for
                        // the found item.
                        InventarioLancamentoPopup NewLancamento = new InventarioLancamentoPopup(Inventario.Id, Inventario.ContagemAtual, mercadoria,
                            1, false);
                        await Navigation.PushPopupAsync(NewLancamento);
                        // Waits until the popup reports it closed, then removes it from the popup
                        // stack so the guard at the top stops blocking values.
                        await NewLancamento.PopupClosedTask;
                        await Navigation.RemovePopupPageAsync(NewLancamento);
                        // The inventory list is reloaded only when the popup finished. A cancelled
                        // popup falls through to the shared delay and reset below.
                        if (NewLancamento.Finished)
                        {
                            CarregarMercadoriasInventario();
                            await Task.Delay(500);
                            IsScanning = false;
                            return;
                        }
                    }
                }
                else
                {
                    // When no item matches, a failure sound plays and the device vibrates.
                    AudioFail.Play();
                    Vibration.Vibrate();
                }

                await Task.Delay(500);
                IsScanning = false;
            }
            else if (GrdPesquisa.IsVisible)
            {
                // On any other screen with the search grid visible, the raw value is copied into
                // the search entry.
                EtrPesquisa.Text = valor;
            }
        }

        void FiltrarMercadorias()
        {
            List<MercadoriaModel> Lista;
            if (!string.IsNullOrEmpty(EtrPesquisa.Text))
            {
                // Text that parses as an int matches only IdMercadoriaVariacao exactly. For
                // example, "123" returns just variation 123 and never matches descriptions or
                // barcodes containing "123".
                if (int.TryParse(EtrPesquisa.Text, out int codProd))
                {
                    Lista = MercadoriaLista.Where(c => c.IdEmpresa == ConfigSistema.IdEmpresa && c.IdMercadoriaVariacao == codProd).OrderBy(c => c.Descricao).ToList();
                }
                else
                {
                    // Any other text is a case-insensitive substring match on the description or a
                    // non-null barcode, sorted by description.
                    Lista = MercadoriaLista.Where(c => c.IdEmpresa == ConfigSistema.IdEmpresa && (c.Descricao.ToUpper().Contains(EtrPesquisa.Text.ToUpper()) || (c.CodigoBarras != null && c.CodigoBarras.ToUpper().Contains(EtrPesquisa.Text.ToUpper())))).OrderBy(c => c.Descricao).ToList();
                }
                if (Lista != null && Lista.Any())
                {
                    Lista.ForEach(x => x.CorFundo = (System.Drawing.Color)PrimaryColor);
                    Lista.ForEach(x => x.CorTexto = (System.Drawing.Color)PrimaryTextColor);
                    // The filtered list is shown and the result controls are made visible. An
                    // empty result clears the list and shows StkEmptyPesquisa instead.
                    Device.BeginInvokeOnMainThread(() => { LtvMercadoria.ItemsSource = Lista; LtvMercadoria.SelectedItem = null; });
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LtvMercadoria.IsVisible = true;
                        StkEmptyPesquisa.IsVisible = false;
                        BtnConfirmarPesquisa.IsVisible = true;
                        StkLoadingPesquisa.IsVisible = false;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LtvMercadoria.ItemsSource = null; LtvMercadoria.SelectedItem = null;
                        LtvMercadoria.IsVisible = false;
                        StkEmptyPesquisa.IsVisible = true;
                        BtnConfirmarPesquisa.IsVisible = false;
                        StkLoadingPesquisa.IsVisible = false;
                    });
                }
            }
            else
            {
                // An empty search restores the full MercadoriaLista with its colors reset.
                MercadoriaLista.ForEach(x => x.CorFundo = (System.Drawing.Color)PrimaryColor);
                MercadoriaLista.ForEach(x => x.CorTexto = (System.Drawing.Color)PrimaryTextColor);
                Device.BeginInvokeOnMainThread(() => { LtvMercadoria.ItemsSource = MercadoriaLista; LtvMercadoria.SelectedItem = null; });
                Device.BeginInvokeOnMainThread(() => { LtvMercadoria.IsVisible = true; StkEmptyPesquisa.IsVisible = false; BtnConfirmarPesquisa.IsVisible = true; StkLoadingPesquisa.IsVisible = false; });
            }
        }

        /// <summary>
        /// Holds the same predicate as the text branch of FiltrarMercadorias, for use as a
        /// standalone filter.
        /// </summary>
        bool FiltrarMercadoriaFunc(MercadoriaModel c)
        {
            return c.IdEmpresa == ConfigSistema.IdEmpresa && (c.Descricao.ToUpper().Contains(EtrPesquisa.Text.ToUpper()) || (c.CodigoBarras != null && c.CodigoBarras.ToUpper().Contains(EtrPesquisa.Text.ToUpper())));
        }

        /// <summary>
        /// Sets the controls directly without dispatching, so it must run on the UI thread. It
        /// matches the visibility state set for a non-empty result.
        /// </summary>
        private void ExibirResultadoPesquisa()
        {
            LtvMercadoria.IsVisible = true;
            StkEmptyPesquisa.IsVisible = false;
            BtnConfirmarPesquisa.IsVisible = true;
            StkLoadingPesquisa.IsVisible = false;
        }

        /// <summary>
        /// Does the same as the empty-result branch of FiltrarMercadorias, also without dispatching
        /// to the main thread.
        /// </summary>
        private void ExibirPesquisaVazia()
        {
            LtvMercadoria.ItemsSource = null; LtvMercadoria.SelectedItem = null;
            LtvMercadoria.IsVisible = false;
            StkEmptyPesquisa.IsVisible = true;
            BtnConfirmarPesquisa.IsVisible = false;
            StkLoadingPesquisa.IsVisible = false;
        }

        private void AtualizarItensListaMercadoria()
        {
            LtvMercadoria.ItemsSource = MercadoriaLista; LtvMercadoria.SelectedItem = null;
        }

        private void ExibirListaMercadoria()
        {
            LtvMercadoria.IsVisible = true;
            StkEmptyPesquisa.IsVisible = false;
            BtnConfirmarPesquisa.IsVisible = true;
            StkLoadingPesquisa.IsVisible = false;
        }

        void RefreshListaMercadorias()
        {
            // Colors are reset before dispatching, so every item is recolored by the time the view
            // rebinds.
            MercadoriaLista.ForEach(x => x.CorFundo = (System.Drawing.Color)PrimaryColor);
            MercadoriaLista.ForEach(x => x.CorTexto = (System.Drawing.Color)PrimaryTextColor);
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Setting null first makes the list view rebind even though the same list
                    // instance is assigned again.
                    LtvMercadoria.ItemsSource = null;
                    LtvMercadoria.ItemsSource = MercadoriaLista;
                    LtvMercadoria.SelectedItem = null;
                    // On an empty list First throws, and the empty catch leaves the view bound but
                    // unscrolled.
                    LtvMercadoria.ScrollTo(MercadoriaLista.First(), ScrollToPosition.Start, ScrollToPosition.Start, false);
                }
                catch { }
            });
        }

        /// <summary>
        /// Does the same rebind and scroll as RefreshListaMercadorias but without recoloring or
        /// dispatching, so the caller must already be on the UI thread.
        /// </summary>
        void RefreshListaItensPesquisa()
        {
            try
            {
                LtvMercadoria.ItemsSource = null;
                LtvMercadoria.ItemsSource = MercadoriaLista;
                LtvMercadoria.SelectedItem = null;
                LtvMercadoria.ScrollTo(MercadoriaLista.First(), ScrollToPosition.Start, ScrollToPosition.Start, false);
            }
            catch { }
        }
    }
}
