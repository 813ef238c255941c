/*
 * Drives the inventory-count and label-audit sections of the home page: listing an inventory's
 * counted goods, adding counts by barcode or search, filtering, sending counts to the server, and
 * printing or editing audit labels. Inventario_Tapped sets the shared Inventario and Filtro
 * fields, and every other inventory handler reads Inventario, so it must run first.
 * CarregarMercadoriasInventario is the one reload path: each handler that changes local rows calls
 * it afterward to rebuild the list and the send button state. Sending posts the current count in
 * pages of 150, then pushes deletions in pages, and returns to the inventory list through
 * BtnVoltarInventario_Clicked. The audit handlers work on MercadoriaAuditoria rows carried in each
 * ImageButton's CommandParameter and match them to MercadoriaLista by company, product and
 * variation.
 */
using ElreTo.Models;
using ElreTo.Pages.Auditoria;
using ElreTo.Pages.Comum;
using static ElreTo.Pages.Comum.OpcoesPage;
using ElreTo.Pages.Inventario;
using ElreTo.Utils;
using ElreTo.Utils.Extensions;
using ElreTo.WS;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;

namespace ElreTo.Pages.Home
{
    public partial class HomePage : ContentPage
    {
        public void Inventario_Tapped(Object sender, EventArgs e)
        {
            // The sender is the tapped card, whose BindingContext is the InventarioModel. The
            // handlers below read this field, so it stays set until another card is tapped.
            Inventario = ((StackLayout)sender).BindingContext as InventarioModel;

            Logger.AberturaPagina($"HomePage -> Inventario -> {Inventario.Id} - {Inventario.Descricao}");

            // Quick mode is stored as "T"/"F" in the system config. Setting IsChecked raises
            // CheckedChanged when the value differs, which writes the same flag back to the config
            // row. The filter is reset to "T" (all lines) each time an inventory is opened.
            CbxModoRapido.IsChecked = "T".Equals(ConfigSistema.FlagModoRapido);
            Filtro = "T";

            LblTituloInventario.Text = Inventario.Descricao;
            this.lblLocalEstoque.Text = Inventario.DescricaoLocalEstoque;
            this.lblData.Text = Inventario.DataHora.ToString();

            this.lblModoRapido.Focus();

            // This reload runs before the status check below because it enables or disables the
            // send button from the unsent lines. For a closed inventory the block below then
            // overrides that and disables the button; for an open one the button keeps the state
            // set here.
            CarregarMercadoriasInventario();

            ClvInventario.IsVisible = false;
            StkEmptyInventario.IsVisible = false;
            BtnEncerrados.IsVisible = false;
            BtnVoltarInventario.IsVisible = true;
            StkInventarioMercadorias.IsVisible = true;
            BtnEnviarInventario.IsVisible = true;
            BtnFiltrarInventario.IsVisible = true;

            // A status of "E" is treated as a closed inventory: filtering and sending are greyed
            // out and the quick-mode, scanner and search controls are hidden.
            if ("E".Equals(Inventario.StatusInventario))
            {
                BtnFiltrarInventario.IsEnabled = false;
                BtnFiltrarInventario.Opacity = 0.5;
                BtnEnviarInventario.IsEnabled = false;
                BtnEnviarInventario.Opacity = 0.5;
                StkModoRapido.IsVisible = false;
                BtnScannerInventario.IsVisible = false;
                BtnPesquisarInventario.IsVisible = false;
            }
            else
            {
                BtnFiltrarInventario.IsEnabled = true;
                BtnFiltrarInventario.Opacity = 1;
                StkModoRapido.IsVisible = true;
                BtnScannerInventario.IsVisible = true;
                BtnPesquisarInventario.IsVisible = true;
            }
        }
        /// <summary>
        /// Restores the inventory-list header and controls and reloads the inventories, honouring
        /// the VisualizarEncerrados toggle. The UI work is marshalled to the main thread because
        /// BtnEnviarInventario_Tapped also calls this from inside Task.Run.
        /// </summary>
        private async void BtnVoltarInventario_Clicked(Object sender, EventArgs e)
        {
            Logger.Info(nameof(HomePage), "Inventario -> Voltar");

            await Device.InvokeOnMainThreadAsync(() =>
            {
                LblTituloInventario.Text = "Inventário";
                BtnEncerrados.IsVisible = true;
                BtnVoltarInventario.IsVisible = false;
                BtnEnviarInventario.IsVisible = false;
                BtnFiltrarInventario.IsVisible = false;
                StkInventarioMercadorias.IsVisible = false;
                StkModoRapido.IsVisible = false;
                BtnScannerInventario.IsVisible = false;
                BtnPesquisarInventario.IsVisible = false;

                CarregarInventarios(VisualizarEncerrados);
            });
        }
        private async void BtnPesquisarInventario_Clicked(Object sender, EventArgs e)
        {
            Logger.AberturaPagina($"HomePage -> PesquisarInventario");

            // The local status may be stale; a closed inventory blocks new entries with a warning.
            if ("E".Equals(Inventario.StatusInventario))
            {
                await MensagemHelper.ExibirMensagem(this, "Não é possível lançar mercadorias em um inventário encerrado, os dados serão atualizados.",
                                    "O inventário foi encerrado!", "Ok", "", AlertLevel.Warning);
                return;
            }

            // Swaps the inventory grid for the shared search grid with an empty query and no
            // selection. The audit search path opens the same grid from GrdAuditoria.
            GrdInventario.IsVisible = false;
            GrdPesquisa.IsVisible = true;
            LtvMercadoria.IsVisible = true;
            LtvMercadoria.SelectedItem = null;
            EtrPesquisa.Text = string.Empty;
            StkEmptyPesquisa.IsVisible = false;
            BtnConfirmarPesquisa.IsVisible = true;
        }
        private async void BtnScannerInventario_Clicked(Object sender, EventArgs e)
        {
            if ("E".Equals(Inventario.StatusInventario))
            {
                await MensagemHelper.ExibirMensagem(this, "Não é possível lançar mercadorias em um inventário encerrado, os dados serão atualizados.",
                                    "O inventário foi encerrado!", "Ok", "", AlertLevel.Warning);
                return;
            }
            // Same ZXing options as the audit scanner: rear camera, harder and inverted decoding,
            // Code 39 extended mode, with the camera resolution chosen by the platform's
            // IApplication service.
            var opt = new MobileBarcodeScanningOptions()
            {
                AutoRotate = true,
                UseFrontCameraIfAvailable = false,
                TryHarder = true,
                TryInverted = true,
                PureBarcode = true,
                UseCode39ExtendedMode = true,
                DisableAutofocus = false,
                CameraResolutionSelector = DependencyService.Get<Utils.Interfaces.IApplication>().CameraResolutionSelectorDelegateImplementation
            };

            ScannerPage scanner = new ScannerPage(opt, "Escaneie a mercadoria!");
            // The popup is pushed, awaited until it closes, then removed; Confirmado and Result
            // are read only after that.
            await Navigation.PushPopupAsync(scanner);
            await scanner.PopupClosedTask;
            await Navigation.RemovePopupPageAsync(scanner);
            if (scanner.Confirmado && !string.IsNullOrEmpty(scanner.Result))
            {
                MercadoriaModel mercInv = new();

                IEnumerable<MercadoriaModel> enumerable = MercadoriaModel.GetByCodigoBarras(ConfigSistema.IdEmpresa, ConfigSistema.FlagDigitoVerificador, scanner.Result);
                // A null result from the lookup becomes a null list, and the check below treats it
                // as "not found".
                List<MercadoriaModel>? mercadorias = enumerable is null ? null : enumerable.ToList();

                if (mercadorias != null && mercadorias.Count > 0)
                {
                    bool novo = false;
                    // When several goods share the barcode, the first one returned is used.
                    mercInv = mercadorias.First();

                    // Looks for an existing line for this product and variation in the current
                    // count. If there is none, a new line is built with the next sequence number
                    // and Qtd 0, so the first quick-mode scan stores Qtd 1.
                    MercadoriaInventario? m = MercadoriaInventario.GetMercadoria(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual, mercInv.IdMercadoria, mercInv.IdMercadoriaVariacao);
                    if (m == null)
                    {
                        m = new MercadoriaInventario
                        {
                            IdEmpresa = mercInv.IdEmpresa,
                            IdInventario = Inventario.Id,
                            IdContagem = Inventario.ContagemAtual,
                            IdUsuario = ConfigSistema.IdUsuario,
                            IdMercadoria = mercInv.IdMercadoria,
                            IdMercadoriaVariacao = mercInv.IdMercadoriaVariacao,
                            Descricao = mercInv.Descricao,
                            IdSequencia = MercadoriaInventario.GetNextIdSequencia(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual),
                            CodigoBarras = mercInv.CodigoBarras,
                            Qtd = 0,
                            FlagExcluido = false
                        };
                        novo = true;
                    }

                    // Quick mode adds one unit per scan without asking for a quantity, e.g. an
                    // existing line at 4 becomes 5, and the line is marked unsent with the current
                    // time. A new line is inserted, an existing one is replaced by its key.
                    if (CbxModoRapido.IsChecked)
                    {
                        m.Qtd += 1;
                        m.DataHora = DateTime.Now;
                        m.FlagEnviado = false;

                        if (novo)
                        {
                            SQLiteHelper.Insert(m);
                        }
                        else
                        {
                            SQLiteHelper.InsertOrReplace(m);
                        }

                        Vibration.Vibrate();
                        AudioBeep.Play();
                        // The toast shows the running quantity with three decimals, e.g. 5 shown
                        // as 5.000 or 5,000 depending on culture.
                        ExibirToast(m.Descricao ?? "", $"Qtd: {m.Qtd:N3}");
                        CarregarMercadoriasInventario();
                    }
                    else
                    {
                        // Without quick mode, the entry popup opens with a suggested quantity of
                        // 1; the list is reloaded only when the popup reports Finished.
                        InventarioLancamentoPopup lancamento = new(Inventario.Id, Inventario.ContagemAtual, mercInv, 1, false);
                        await Navigation.PushPopupAsync(lancamento);
                        await lancamento.PopupClosedTask;
                        await Navigation.RemovePopupPageAsync(lancamento);

                        if (lancamento.Finished)
                        {
                            CarregarMercadoriasInventario();
                        }
                    }

                }
                else
                {
                    // An unknown barcode only plays the fail sound, vibrates and logs the raw
                    // scan; nothing is stored.
                    AudioFail.Play();
                    Vibration.Vibrate();
                    Logger.Warning("Produto não encontrado", "\r\n" + "Resultado scanner: " + scanner.Result);
                }
            }
        }
        private void CbxModoRapido_CheckedChanged(Object sender, CheckedChangedEventArgs e)
        {
            // Persists the quick-mode choice to the config row, then reloads the config from row
            // id 1 so ConfigSistema reflects what was stored.
            ConfigSistema.FlagModoRapido = CbxModoRapido.IsChecked ? "T" : "F";
            SQLiteHelper.InsertOrReplace(ConfigSistema);
            ConfigSistema = ConfigSistemaModel.Get(1);
        }
        private async void BtnFiltrarInventario_Tapped(Object sender, EventArgs e)
        {
            // Offers three options and compares the chosen one by reference with these instances.
            // Closing the popup without a choice matches none of them and leaves Filtro and the
            // list unchanged.
            List<Opcoes> opcoes = new();

            Opcoes OpcaoTodos = new() { Descricao = "Todos", Icone = "todos" };
            Opcoes OpcaoEnviados = new() { Descricao = "Enviados", Icone = "enviados" };
            Opcoes OpcaoPendentes = new() { Descricao = "Pendentes", Icone = "pendentes" };

            opcoes.Add(OpcaoTodos);
            opcoes.Add(OpcaoEnviados);
            opcoes.Add(OpcaoPendentes);

            OpcoesPage opcoesPage = new(opcoes);

            await Navigation.PushPopupAsync(opcoesPage);
            await opcoesPage.PopupClosedTask;
            await Navigation.PopAllPopupAsync();
            if(opcoesPage.Selecionado == OpcaoTodos)
            {
                // Filtro codes used by CarregarMercadoriasInventario: "T" all, "E" sent, "P"
                // pending.
                Filtro = "T";
                CarregarMercadoriasInventario();
            }
            else if (opcoesPage.Selecionado == OpcaoEnviados)
            {
                Filtro = "E";
                CarregarMercadoriasInventario();
            }
            else if (opcoesPage.Selecionado == OpcaoPendentes)
            {
                Filtro = "P";
                CarregarMercadoriasInventario();
            }
        }
        public async void BtnEnviarInventario_Tapped(Object sender, EventArgs e)
        {
            await MensagemHelper.ExibirLoading("Enviando...");

            // Lines are sent in pages of 150: for 320 lines, skip goes 0, 150, 300 and the loop
            // stops after the third page returns 20 lines. With exactly 300 lines, a third request
            // is made and posts an empty page.
            int skip = 0;
            int limit = 150;
            bool continuar = true;
            string retorno = string.Empty;
            IList<MercadoriaInventario> mercadoriaLista = new List<MercadoriaInventario>();

            // For the MeuERP integration, the pages are posted on a background task. In this
            // branch, replies other than the closed-inventory one do not change local rows, no
            // deletions are pushed and no error message is shown; the loading overlay is hidden
            // and the method returns.
            if (ConfigSistema.TipoIntegracao == (int)Definicao.TipoIntegracao.MeuERP)
            {
                await Task.Run(async () =>
                {
                    while (continuar)
                    {
                        mercadoriaLista = MercadoriaInventario.Get(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual, skip, limit);
                        ServiceWrapper serviceWrapper = new (ConfigSistema, "");
                        string resultado = await serviceWrapper.PostUsingMercadoria(ConfigSistema.Host, "/v5/inventario/post", mercadoriaLista);
                        retorno = resultado;

                        // A closed-inventory reply stops sending: the user is warned, local data
                        // is refreshed from the server, and the page goes back to the inventory
                        // list. SUCESSO and NAO_ENCONTRADO from the refresh are both accepted
                        // without an error message.
                        if ("INVENTARIO_ENCERRADO".Equals(retorno))
                        {
                            await MensagemHelper.OcultarLoading();

                            await MensagemHelper.ExibirMensagem(this, "Não é possível enviar mercadorias para um inventário encerrado, os dados serão atualizados.",
                                    "O inventário foi encerrado!", "Ok", "", AlertLevel.Warning);

                            int retSql = await SQLiteHelper.AtualizarDados(ConfigSistema);
                            if(retSql != Definicao.SUCESSO && retSql != Definicao.NAO_ENCONTRADO)
                            {
                                await MensagemHelper.ExibirMensagem(this, "Não foi possível atualizar os dados, tente novamente mais tarde.", "Falha ao atualizar dados!", "Ok", "", AlertLevel.Error);
                            }

                            BtnVoltarInventario_Clicked(sender, e);
                            return;
                        }

                        skip += limit;
                        // A short page means the last page has been read.
                        continuar = mercadoriaLista.Count >= limit;
                    }
                });

                await MensagemHelper.OcultarLoading();
                return;
            }

            // Same paging and closed-inventory handling as the branch above, but on the calling
            // context and with local rows updated on success.
            while (continuar)
            {
                mercadoriaLista = MercadoriaInventario.Get(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual, skip, limit);
                ServiceWrapper serviceWrapper = new (ConfigSistema, "");
                string resultado = await serviceWrapper.PostUsingMercadoria(ConfigSistema.Host, "/v5/inventario/post", mercadoriaLista);
                retorno = resultado;

                if ("INVENTARIO_ENCERRADO".Equals(retorno))
                {
                    await MensagemHelper.OcultarLoading();

                    await MensagemHelper.ExibirMensagem(this, "Não é possível enviar mercadorias para um inventário encerrado, os dados serão atualizados.",
                            "O inventário foi encerrado!", "Ok", "", AlertLevel.Warning);

                    int retSql = await SQLiteHelper.AtualizarDados(ConfigSistema);
                    if(retSql != Definicao.SUCESSO && retSql != Definicao.NAO_ENCONTRADO)
                    {
                        await MensagemHelper.ExibirMensagem(this, "Não foi possível atualizar os dados, tente novamente mais tarde.", "Falha ao atualizar dados!", "Ok", "", AlertLevel.Error);
                    }

                    BtnVoltarInventario_Clicked(sender, e);
                    return;
                }

                // An OK reply marks the page's lines as sent. The pages stay the same while this
                // runs, because Get pages the stored order before it sorts.
                if ("OK".Equals(retorno))
                {
                    foreach (MercadoriaInventario m in mercadoriaLista)
                    {
                        m.FlagEnviado = true;
                        SQLiteHelper.InsertOrReplace(m);
                    }
                }

                skip += limit;
                continuar = mercadoriaLista.Count >= limit;
            }

            // Second pass: lines deleted locally are pushed to the server page by page. Only those
            // not yet sent are posted, one request each, and each is marked sent when the server
            // answers "OK" so it is not posted again.
            skip = 0;
            continuar = true;

            await MensagemHelper.ExibirLoading("Excluindo...");

            while (continuar)
            {
                List<MercadoriaInventario> excluidos = MercadoriaInventario.GetExcluidos(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual, skip, limit).ToList();
                List<MercadoriaInventario> mercadoriaLista2 = excluidos.Where(c => !c.FlagEnviado).ToList();

                foreach (MercadoriaInventario m in mercadoriaLista2)
                {
                    string retornoExc = await MercadoriaInventario.ExcluirTotalServidor(ConfigSistema, m.IdInventario, m.IdMercadoria, m.IdMercadoriaVariacao, m.Qtd);
                    if ("OK".Equals(retornoExc))
                    {
                        m.FlagEnviado = true;
                        SQLiteHelper.InsertOrReplace(m);
                    }
                }

                skip += limit;
                // Paging follows the unfiltered page size, so pages that hold only sent deletions
                // still advance the loop.
                continuar = excluidos.Count >= limit;
            }

            await MensagemHelper.OcultarLoading();

            // retorno holds the reply to the last page posted in the first pass; any other reply
            // shows an error and leaves the user on the goods list.
            if (!retorno.Equals("OK"))
            {
                await MensagemHelper.ExibirMensagem(this, "Não foi possível enviar as mercadorias para o inventário, tente novamente mais tarde.", "Falha ao enviar mercadorias!", "Ok", "", AlertLevel.Error);
                return;
            }

            // The back handler is not awaited; the toast is shown after a 300 ms delay.
            BtnVoltarInventario_Clicked(sender, e);
            await Task.Delay(300);
            ExibirToast("Mercadorias enviadas com sucesso!", "");
        }
        /// <summary>
        /// Reads every line of the current count from SQLite. The send button depends on whether
        /// any line is unsent across the whole count, before the filter is applied, so a "Sent"
        /// view still allows sending when pending lines exist.
        /// </summary>
        public void CarregarMercadoriasInventario()
        {
            List<MercadoriaInventario> lista = MercadoriaInventario.Get(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual);

            if (lista.Any(c => !c.FlagEnviado))
            {
                BtnEnviarInventario.IsEnabled = true;
                BtnEnviarInventario.Opacity = 1;
            }
            else
            {
                BtnEnviarInventario.IsEnabled = false;
                BtnEnviarInventario.Opacity = 0.5;
            }

            // Filtro "E" keeps sent lines and "P" keeps pending ones; "T" or any other value keeps
            // the full list.
            switch (Filtro)
            {
                case "E":
                    lista = lista.Where(c => c.FlagEnviado).ToList();
                    break;
                case "P":
                    lista = lista.Where(c => !c.FlagEnviado).ToList();
                    break;
            }

            if(lista.Any())
            {
                // After each reload the list is scrolled to its first item; an empty result clears
                // the ItemsSource instead.
                listMercadorias.ItemsSource = lista;
                listMercadorias.ScrollTo(lista.First(), position: ScrollToPosition.MakeVisible, animated: false);
            }
            else
            {
                listMercadorias.ItemsSource = null;
            }
        }
        /// <summary>
        /// Editing is refused for a closed inventory and for lines already sent. Otherwise the
        /// entry popup opens with the line's current quantity, and the list is reloaded whether or
        /// not the popup finished.
        /// </summary>
        public async void OnTappedMercadoriaInventario(object sender, ItemTappedEventArgs e)
        {
            if ("E".Equals(Inventario.StatusInventario))
            {
                await MensagemHelper.ExibirMensagem(this, "O inventário selecionado está encerrado.",
                                    "Não é possivel editar o item!", "Ok", "", AlertLevel.Warning);
                return;
            }

            MercadoriaInventario inv = e.Item as MercadoriaInventario;

            if (inv.FlagEnviado)
            {
                await MensagemHelper.ExibirMensagem(this, "A mercadoria selecionada está sincronizada.",
                                    "Não é possivel editar o item!", "Ok", "", AlertLevel.Warning);
                return;
            }

            // The popup takes the product model, so it is looked up again by company, product and
            // variation.
            MercadoriaModel mercadoria = MercadoriaModel.Get(ConfigSistema.IdEmpresa, inv.IdMercadoria, inv.IdMercadoriaVariacao);

            InventarioLancamentoPopup lancamento = new(Inventario.Id, Inventario.ContagemAtual, mercadoria, inv.Qtd, true);
            await Navigation.PushPopupAsync(lancamento);
            await lancamento.PopupClosedTask;
            await Navigation.RemovePopupPageAsync(lancamento);

            CarregarMercadoriasInventario();
        }
        private void BtnPesquisarAuditoria_Clicked(Object sender, EventArgs e)
        {
            PesquisarAuditoria();
        }
        /// <summary>
        /// Opens the scanner with the same options as the inventory scanner and, on a confirmed
        /// non-empty read, opens the audit search prefilled with the code.
        /// </summary>
        private async void BtnScannerAuditoria_Clicked(Object sender, EventArgs e)
        {
            var opt = new MobileBarcodeScanningOptions()
            {
                AutoRotate = true,
                UseFrontCameraIfAvailable = false,
                TryHarder = true,
                TryInverted = true,
                PureBarcode = true,
                UseCode39ExtendedMode = true,
                DisableAutofocus = false,
                CameraResolutionSelector = DependencyService.Get<Utils.Interfaces.IApplication>().CameraResolutionSelectorDelegateImplementation
            };

            ScannerPage scanner = new ScannerPage(opt, "Escaneie a mercadoria!");
            await Navigation.PushPopupAsync(scanner);
            await scanner.PopupClosedTask;
            await Navigation.RemovePopupPageAsync(scanner);
            if (scanner.Confirmado && !string.IsNullOrEmpty(scanner.Result))
            {
                PesquisarAuditoria(scanner.Result);
            }
        }
        /// <summary>
        /// Shows the shared search grid in place of the audit grid. The query box gets the given
        /// text unless it is empty or whitespace, in which case it is cleared; the button handler
        /// passes nothing, so it always starts empty.
        /// </summary>
        private void PesquisarAuditoria(string pesquisaMercadoria = "")
        {
            Logger.AberturaPagina($"HomePage -> PesquisarAuditoria -> filtro: {pesquisaMercadoria}");

            GrdAuditoria.IsVisible = false;
            GrdPesquisa.IsVisible = true;
            LtvMercadoria.IsVisible = true;
            LtvMercadoria.SelectedItem = null;
            StkEmptyPesquisa.IsVisible = false;
            BtnConfirmarPesquisa.IsVisible = true;

            if (pesquisaMercadoria != null && !string.IsNullOrEmpty(pesquisaMercadoria) && !string.IsNullOrEmpty(pesquisaMercadoria.Trim()))
            {
                EtrPesquisa.Text = pesquisaMercadoria;
            }
            else
            {
                EtrPesquisa.Text = string.Empty;
            }
        }
        private async void BtnImprimir_Clicked(Object sender, EventArgs e)
        {
            await MensagemHelper.ExibirLoading("Imprimindo etiquetas...");

            // Printing runs on a background task. Any exception is logged, the printer is
            // disconnected if it was created, and the loading overlay is hidden. One label is
            // printed per tap; QtdEtiquetas is not read here.
            await Task.Run(async () =>
            {
                Utils.Interfaces.IImpressora? impressora = null;
                try
                {
                    MercadoriaAuditoria? mercadoriaAuditoria = ((ImageButton)sender).CommandParameter as MercadoriaAuditoria;
                    // The product model supplies the price and barcode; if the audit row has no
                    // match in MercadoriaLista, nothing is printed.
                    MercadoriaModel? mercadoria = MercadoriaLista.FirstOrDefault(c => c.IdEmpresa == mercadoriaAuditoria!.IdEmpresa
                                                                                && c.IdMercadoria == mercadoriaAuditoria.IdMercadoria
                                                                                && c.IdMercadoriaVariacao == mercadoriaAuditoria.IdMercadoriaVariacao);
                    
                    if (mercadoria == null)
                    {
                        await MensagemHelper.OcultarLoading();
                        return;
                    }

                    ConfigImpressoraModel config = ConfigImpressoraModel.Get();
                    impressora = new ImpressoraEscPos(config.Nome!);
                    impressora.Conectar();
                    
                    // Feeds LinhasAvancoCabecalho blank lines before the label; zero or a negative
                    // value feeds none. The dashed rule is LinhasExpandido characters wide.
                    for (int i = config.LinhasAvancoCabecalho; i > 0; i--)
                    {
                        impressora.AvancarLinha();
                    }

                    impressora.ImprimirTextoGrande(new string('-', config.LinhasExpandido));
                    
                    string LinhaEspacoAuxiliar = mercadoriaAuditoria!.Descricao;

                    // A description longer than one line is cut into chunks of LinhasExpandido
                    // characters, at most two lines. With a width of 16 and 40 characters,
                    // characters 0 to 15 and 16 to 31 are printed and the rest is dropped. Each
                    // chunk is trimmed and re-padded to the full width.
                    if (LinhaEspacoAuxiliar.Length > config.LinhasExpandido)
                    {
                        int totalImpresso = 0;
                        int i = 0;

                        while (i < LinhaEspacoAuxiliar.Length && totalImpresso < 2)
                        {
                            int count = Math.Min(i + config.LinhasExpandido, LinhaEspacoAuxiliar.Length) - i;
                            string linha = LinhaEspacoAuxiliar.Substring(i, count).Trim().PadRight(config.LinhasExpandido);
                            impressora.ImprimirTextoGrande(linha);

                            totalImpresso++;
                            i += config.LinhasExpandido;
                        }
                    }
                    else
                    {
                        // A description that fits takes one padded line plus an extra line feed.
                        impressora.ImprimirTextoGrande(LinhaEspacoAuxiliar.PadRight(config.LinhasExpandido));
                        impressora.AvancarLinha();
                    }


                    // The price is right-aligned after "R$ ": with a width of 16, the formatted
                    // price is padded on the left to 13 characters. PadLeft does not truncate, so
                    // a longer price makes the line wider.
                    LinhaEspacoAuxiliar = "R$ ";
                    LinhaEspacoAuxiliar += mercadoria.ValPreco.ToString("N2").PadLeft(config.LinhasExpandido - LinhaEspacoAuxiliar.Length);
                    impressora.ImprimirTextoGrande(LinhaEspacoAuxiliar);

                    // The Code 128 barcode and its text line are printed only when the product has
                    // a barcode; the text is padded with PadBoth to the normal-text width.
                    if (!string.IsNullOrEmpty(mercadoria.CodigoBarras))
                    {
                        impressora.AvancarLinha();
                        impressora.ImprimirCode128(mercadoria.CodigoBarras!);
                        impressora.ImprimirTextoNormal(mercadoria.CodigoBarras!.PadBoth(config.LinhasNormal!));
                    }

                    impressora.ImprimirTextoGrande(new string('-', config.LinhasExpandido));
                    impressora.AvancarLinha();

                    // Feeds LinhasAvancoRodape blank lines after the closing rule before
                    // disconnecting.
                    for (int i = config.LinhasAvancoRodape; i > 0; i--)
                    {
                        impressora.AvancarLinha();
                    }

                    impressora.Desconectar();
                    await MensagemHelper.OcultarLoading();
                }
                catch (Exception ex)
                {
                    Logger.Erro(ex, this, ex.Message);
                    impressora?.Desconectar();
                    await MensagemHelper.OcultarLoading();
                }
            });
        }
        /// <summary>
        /// Opens the audit entry popup for the matched product. When the popup reports Adicionar, a
        /// label count of zero or less deletes the audit row; otherwise the new count is saved. The
        /// list is reloaded in both cases. Nothing happens if the row has no product in
        /// MercadoriaLista.
        /// </summary>
        private async void BtnEditar_Clicked(Object sender, EventArgs e)
        {
            MercadoriaAuditoria? mercadoriaAuditoria = ((ImageButton)sender).CommandParameter as MercadoriaAuditoria;
            MercadoriaModel? mercadoria = MercadoriaLista.FirstOrDefault(c => c.IdEmpresa == mercadoriaAuditoria!.IdEmpresa
                                                                                && c.IdMercadoria == mercadoriaAuditoria.IdMercadoria
                                                                                && c.IdMercadoriaVariacao == mercadoriaAuditoria.IdMercadoriaVariacao);

            if (mercadoria == null)
                return;

            AuditoriaLancamentoPopup AuditoriaLancamentoPopup = new(mercadoria, true);
            await Navigation.PushPopupAsync(AuditoriaLancamentoPopup);
            await AuditoriaLancamentoPopup.PopupClosedTask;
            if (AuditoriaLancamentoPopup.Adicionar)
            {
                if (AuditoriaLancamentoPopup.QtdEtiquetas <= 0)
                {
                    MercadoriaAuditoria.Excluir(mercadoriaAuditoria!._Id);
                }
                else
                {
                    mercadoriaAuditoria!.QtdEtiquetas = AuditoriaLancamentoPopup.QtdEtiquetas;
                    SQLiteHelper.InsertOrReplace(mercadoriaAuditoria);
                }

                CarregarAuditoria();
            }
        }
        /// <summary>
        /// Asks for confirmation with the remove-audit message; on confirm, the row is deleted by
        /// its local _Id and the audit list is reloaded.
        /// </summary>
        private async void BtnExcluir_Clicked(Object sender, EventArgs e)
        {
            bool OK = await MensagemHelper.ExibirMensagem(this, MensagemHelper.REMOVER_AUDITORIA, MensagemHelper.TITULO_REMOVER_AUDITORIA,
                                        "Remover", "Voltar", AlertLevel.Question);

            if (!OK)
            {
                return;
            }

            MercadoriaAuditoria? model = ((ImageButton)sender).CommandParameter as MercadoriaAuditoria;
            MercadoriaAuditoria.Excluir(model!._Id);
            CarregarAuditoria();
        }
    }
}
