/*
 * Runs the home page's product search panel and the sending of audit labels. Typing refilters the
 * product list, a tap highlights one row, and confirming applies the selected product to whichever
 * screen TipoTela names. For an inventory that means a direct one-unit count in quick mode or a
 * count entered in a popup. For an audit it means a popup whose label quantity is added to the
 * stored audit entry. Sending posts the stored audit entries to one of two endpoints chosen by the
 * integration type and deletes them on success. Each flow ends by switching the visible grid,
 * reloading it, and resetting selection through ZerarSelecao.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ElreTo.Models;
using ElreTo.Pages.Auditoria;
using ElreTo.Pages.Comum;
using ElreTo.Pages.Inventario;
using ElreTo.Utils;
using ElreTo.WS;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using Device = Xamarin.Forms.Device;

namespace ElreTo.Pages.Home
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Shows a loading notice, then does the whole send inside Task.Run. Only CarregarAuditoria
        /// is marshalled to the main thread. On every path, success, failure response or exception,
        /// the loading notice is hidden before the toast or message appears.
        /// </summary>
        async void BtnEnviar_Clicked(object sender, EventArgs e)
        {
            await MensagemHelper.ExibirLoading("Enviando etiquetas...");

            try
            {
                await Task.Run(async () => {
                    var lstMercadoriaAuditoria = MercadoriaAuditoria.Get();

                    // MeuERP sends only entries with at least one label, each as an
                    // item1/item2/item3 triple. The other integration sends the full list,
                    // zero-quantity entries included.
                    if (ConfigSistema.TipoIntegracao == (int)Definicao.TipoIntegracao.MeuERP)
                    {
                        EmpresaModel empresa = EmpresaModel.Get();

                        // The Select is deferred, so the catalogue lookup runs while
                        // JArray.FromObject enumerates it. A missing match therefore throws at
                        // that point, before any request is made.
                        var objectToSend = lstMercadoriaAuditoria.Where(c => c.QtdEtiquetas > 0).Select(mercadoria => {
                            var mercadoriaLista = MercadoriaLista.First(c =>
                                c.IdEmpresa == empresa.IdEmpresa &&
                                c.IdMercadoria == mercadoria.IdMercadoria &&
                                c.IdMercadoriaVariacao == mercadoria.IdMercadoriaVariacao
                            );

                            // For example, variation 10 with 3 labels and a list price of 5.5
                            // serializes as {"item1":10,"item2":3,"item3":5.5}.
                            return new { item1 = mercadoria.IdMercadoriaVariacao, item2 = mercadoria.QtdEtiquetas, item3 = mercadoriaLista.ValPreco };
                        });

                        var response = await new ServiceWrapper(ConfigSistema, empresa.CodigoApi).PostMeuErp($"/etiqueta/importar/salvar/v1?IdUsuario={ConfigSistema.IdUsuario}", Newtonsoft.Json.Linq.JArray.FromObject(objectToSend).ToString());

                        // Success is an exact, case-sensitive "OK". Any other response, null
                        // included, keeps the stored entries so they can be sent again.
                        if ("OK".Equals(response))
                        {
                            // Local entries are deleted only after the server has accepted them.
                            // The list reload happens afterwards on the main thread because it
                            // touches the UI.
                            MercadoriaAuditoria.Excluir();
                       
                            await Device.InvokeOnMainThreadAsync(() => {
                        
                                CarregarAuditoria();
                            });

                            await MensagemHelper.OcultarLoading();

                            ExibirToast(MensagemHelper.SUCESSO_ENVIAR_ETIQUETA);
                        }
                        else
                        {
                            await MensagemHelper.OcultarLoading();

                            await MensagemHelper.ExibirMensagem(
                                this,
                                MensagemHelper.FALHA_ENVIAR_ETIQUETA,
                                MensagemHelper.TITULO_FALHA_ENVIAR_ETIQUETA,
                                "Ok",
                                "",
                                AlertLevel.Error
                            );
                        }
                    }
                    else
                    {       
                        // Posts to the configured host, and here the success token is "SUCESSO"
                        // rather than "OK".
                        var response = await new ServiceWrapper(ConfigSistema, "").PostUsingEtiqueta(ConfigSistema.Host, $"/v5/etiqueta?IdUsuario={ConfigSistema.IdUsuario}", lstMercadoriaAuditoria.ToList());
  
                        if ("SUCESSO".Equals(response))
                        {
                            MercadoriaAuditoria.Excluir();
                       
                            await Device.InvokeOnMainThreadAsync(() => {
                        
                                CarregarAuditoria();
                            });

                            await MensagemHelper.OcultarLoading();

                            ExibirToast(MensagemHelper.SUCESSO_ENVIAR_ETIQUETA);
                        }
                        else
                        {
                            await MensagemHelper.OcultarLoading();

                            await MensagemHelper.ExibirMensagem(
                                this,
                                MensagemHelper.FALHA_ENVIAR_ETIQUETA,
                                MensagemHelper.TITULO_FALHA_ENVIAR_ETIQUETA,
                                "Ok",
                                "",
                                AlertLevel.Error
                            );
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // A failure inside the send (a label whose product is no longer in the catalogue,
                // for example) is logged and shown, and the loading notice is hidden.
                Logger.Erro(ex, this, ex.Message);
                await MensagemHelper.OcultarLoading();
                await MensagemHelper.ExibirMensagem(this, MensagemHelper.FALHA_ENVIAR_ETIQUETA, MensagemHelper.TITULO_FALHA_ENVIAR_ETIQUETA, "Ok", "", AlertLevel.Error);
            }
        }

        /// <summary>
        /// Returns to the grid matching TipoTela. For any other screen type, the search grid stays
        /// visible, but the selection is still reset.
        /// </summary>
        void BtnVoltarPesquisa_Clicked(object sender, EventArgs e)
        {
            if (TipoTela == Tela.Inventario)
            {
                GrdPesquisa.IsVisible = false;
                GrdInventario.IsVisible = true;
                
            }
            else if (TipoTela == Tela.Auditoria)
            {
                GrdPesquisa.IsVisible = false;
                GrdAuditoria.IsVisible = true;
            }

            ZerarSelecao();
        }

        /// <summary>
        /// Both known screen types filter the same way, and any other type skips filtering. The
        /// selection is cleared on every keystroke because the selected row may no longer be in the
        /// filtered list.
        /// </summary>
        async void EtrPesquisa_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TipoTela == Tela.Inventario)
                FiltrarMercadorias();
            else if (TipoTela == Tela.Auditoria)
                FiltrarMercadorias();

            ZerarSelecao();
        }

        async void BtnConfirmarPesquisa_Tapped(object sender, EventArgs e)
        {
            MercadoriaModel mercadoria = LtvMercadoria.SelectedItem as MercadoriaModel;

            if (TipoTela == Tela.Inventario)
            {
                // With no selected product, confirming does nothing.
                if (mercadoria == null)
                    return;

                // Quick mode counts one unit with no popup. The existing row is looked up by
                // company, inventory, current count, product and variation.
                if (CbxModoRapido.IsChecked)
                {
                    MercadoriaInventario mercadoriaInventario = MercadoriaInventario.GetMercadoria(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual, mercadoria.IdMercadoria, mercadoria.IdMercadoriaVariacao);

                    if (mercadoriaInventario == null)
                    {
                        // A new row takes the next sequence number within this count and starts at
                        // quantity 1.
                        mercadoriaInventario = new MercadoriaInventario
                        {
                            IdEmpresa = mercadoria.IdEmpresa,
                            IdInventario = Inventario.Id,
                            IdMercadoria = mercadoria.IdMercadoria,
                            IdMercadoriaVariacao = mercadoria.IdMercadoriaVariacao,
                            IdSequencia = MercadoriaInventario.GetNextIdSequencia(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual),
                            Descricao = mercadoria.Descricao,
                            CodigoBarras = (mercadoria.CodigoBarras ?? string.Empty),
                            IdContagem = Inventario.ContagemAtual,
                            IdUsuario = ConfigSistema.IdUsuario,
                            FlagEnviado = false,
                            DataHora = DateTime.Now,
                            Qtd = 1
                        };

                        SQLiteHelper.Insert(mercadoriaInventario);
                    }
                    else
                    {
                        // An existing row grows by one, for example Qtd 4 becomes 5. FlagEnviado
                        // is reset to false, so the changed count is marked unsent again.
                        mercadoriaInventario.DataHora = DateTime.Now;
                        mercadoriaInventario.FlagEnviado = false;
                        mercadoriaInventario.Qtd += 1;

                        SQLiteHelper.InsertOrReplace(mercadoriaInventario);
                    }

                    GrdPesquisa.IsVisible = false;
                    GrdInventario.IsVisible = true;

                    CarregarMercadoriasInventario();

                    ZerarSelecao();

                    return;
                }

                // Normal mode opens the count popup with an initial quantity of 1. The page waits
                // until the popup closes, then removes it explicitly.
                InventarioLancamentoPopup lancamento = new InventarioLancamentoPopup(Inventario.Id, Inventario.ContagemAtual, mercadoria, 1, false);
                
                await Navigation.PushPopupAsync(lancamento);
                
                await lancamento.PopupClosedTask;

                await Navigation.RemovePopupPageAsync(lancamento);

                // The page returns to the inventory grid only when the popup reports Finished.
                // Otherwise, the search panel and selection stay as they were.
                if (lancamento.Finished)
                {
                    GrdPesquisa.IsVisible = false;
                    GrdInventario.IsVisible = true;

                    CarregarMercadoriasInventario();

                    ZerarSelecao();
                }
            }
            else if (TipoTela == Tela.Auditoria)
            {
                if (mercadoria == null)
                    return;

                AuditoriaLancamentoPopup popup = new AuditoriaLancamentoPopup(mercadoria, false);

                await Navigation.PushPopupAsync(popup);

                await popup.PopupClosedTask;

                // If the popup closes without Adicionar, nothing is stored and the search panel
                // stays open.
                if (!popup.Adicionar)
                    return;

                MercadoriaAuditoria mercadoriaAuditoria = MercadoriaAuditoria.Get(mercadoria.IdMercadoria, mercadoria.IdMercadoriaVariacao);

                // A new entry starts at zero labels so the popup's count can be added uniformly.
                // An entry that already has 2 labels, confirmed with 3 more, ends up with 5.
                if (mercadoriaAuditoria == null)
                {
                    mercadoriaAuditoria = new MercadoriaAuditoria
                    {
                        IdEmpresa = mercadoria.IdEmpresa,
                        IdMercadoria = mercadoria.IdMercadoria,
                        IdMercadoriaVariacao = mercadoria.IdMercadoriaVariacao,
                        Descricao = mercadoria.Descricao,
                        QtdEtiquetas = 0
                    };
                }

                mercadoriaAuditoria.DataHora = DateTime.Now;
                mercadoriaAuditoria.QtdEtiquetas = mercadoriaAuditoria.QtdEtiquetas + popup.QtdEtiquetas;

                SQLiteHelper.InsertOrReplace(mercadoriaAuditoria);

                GrdPesquisa.IsVisible = false;
                GrdAuditoria.IsVisible = true;

                CarregarAuditoria();

                ZerarSelecao();
            }
        }
        
        /// <summary>
        /// Clears the ListView selection and restores the default colors on every row. A null
        /// product list is skipped.
        /// </summary>
        async void ZerarSelecao()
        {
            LtvMercadoria.SelectedItem = null;

            MercadoriaLista?.ForEach(c => c.CorFundo = (Color)Application.Current.Resources["PrimaryColor"]);
            MercadoriaLista?.ForEach(c => c.CorTexto = (Color)Application.Current.Resources["PrimaryTextColor"]);
        }

        /// <summary>
        /// Highlights the row manually. All rows are reset to the default colors, then the tapped
        /// one gets the secondary colors. The sender is the row's StackLayout, whose BindingContext
        /// is the product.
        /// </summary>
        void LtvMercadoria_Tapped(object sender, EventArgs e)
        {
            try
            {
                MercadoriaLista?.ForEach(c => c.CorFundo = (Color)Application.Current.Resources["PrimaryColor"]);
                MercadoriaLista?.ForEach(c => c.CorTexto = (Color)Application.Current.Resources["PrimaryTextColor"]);

                MercadoriaModel selected = (MercadoriaModel)((StackLayout)sender).BindingContext;

                selected.CorFundo = (Color)Application.Current.Resources["SecondaryColor"];
                selected.CorTexto = (Color)Application.Current.Resources["SecondaryTextColor"];

                // Mirrors the highlight into SelectedItem, which BtnConfirmarPesquisa_Tapped
                // reads.
                LtvMercadoria.SelectedItem = selected;
            }
            catch { }
        }

        /// <summary>
        /// Changing the text raises TextChanged, which refilters the list and clears the selection.
        /// If the field is already empty, no event fires.
        /// </summary>
        void BtnLimparPesquisa_Clicked(object sender, EventArgs e)
        {
            EtrPesquisa.Text = string.Empty;
        }

        /// <summary>
        /// Requests focus again as soon as BtnFocoScanner loses it, so it keeps the focus.
        /// </summary>
        void BtnFocoScanner_Unfocused(object sender, FocusEventArgs e)
        {
            BtnFocoScanner.Focus();
        }
    }
}
