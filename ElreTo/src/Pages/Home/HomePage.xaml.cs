/*
 * Runs the app's main screen, which switches between an inventory tab, an audit tab and a settings
 * page, and turns barcode scans into count entries. The constructor builds the item templates,
 * loads configuration record 1, fills the inventory and audit lists, loads the success and failure
 * sounds and starts a catalogue refresh. Tab handlers set TipoTela and show or hide the grids. The
 * "BarCode" subscription, live only between OnAppearing and OnDisappearing, reads TipoTela to send
 * each scan to audit search, to the open count or to the search box. Atualizar refreshes local
 * data off the main thread, then goes back to the inventory tab and reloads the search catalogue.
 */
using ElreTo.Pages.Config;
using ElreTo.Pages.Comum;
using ElreTo.Pages.Inventario;
using ElreTo.Utils.Extensions;
using ElreTo.Utils.Interfaces;
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Configuration record 1. It is read in the constructor and read again after each
        /// successful refresh, and its IdEmpresa scopes the inventory, merchandise and count
        /// queries here.
        /// </summary>
        private Models.ConfigSistemaModel ConfigSistema { get; set; }
        /// <summary>
        /// The active tab, which the barcode handler uses to route scans; the page starts on
        /// Inventario.
        /// </summary>
        private Tela TipoTela { get; set; } = Tela.Inventario;
        /// <summary>
        /// Flipped by BtnEncerrados_Tapped and passed to InventarioModel.Get so that closed
        /// inventories are included or left out.
        /// </summary>
        private bool VisualizarEncerrados { get; set; } = false;
        /// <summary>
        /// When the audit tab opens, "T" shows the audit totals panel; any other value hides it.
        /// </summary>
        private string Filtro { get; set; } = "T";
        /// <summary>
        /// The inventory whose count is open. Choosing the inventory tab clears it, and the scan
        /// handler reads its Id and ContagemAtual only while BtnVoltarInventario is visible.
        /// </summary>
        private Models.InventarioModel Inventario { get; set; }
        /// <summary>
        /// Two separate players keep the success and failure sounds loaded at the same time; both
        /// are filled from embedded resources in the constructor.
        /// </summary>
        private ISimpleAudioPlayer AudioBeep { get; set; } = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
        private ISimpleAudioPlayer AudioFail { get; set; } = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
        /// <summary>
        /// While true, further scans on the inventory tab are dropped. It is cleared 500 ms after
        /// each scan is handled.
        /// </summary>
        private bool IsScanning { get; set; } = false;
        /// <summary>
        /// Catalogue shown in the search list. CarregarPesquisa replaces it from a background task.
        /// </summary>
        private List<Models.MercadoriaModel> MercadoriaLista { get; set; } = new List<Models.MercadoriaModel>();
        public HomePage()
        {
            this.InitializeComponent();
            ClvInventario.ItemTemplate = new DataTemplate(CriarItemInventario);
            LoadCollectionViewStyle();
            ClvAuditoria.ItemTemplate = CreateMercadoriaAuditoriaTemplate();
            LtvMercadoria.ItemTemplate = CreateMercadoriaItemTemplate();

            Utils.Logger.AberturaPagina("HomePage");
            this.BindingContext = this;
            // This must come before CarregarInventarios and CarregarPesquisa, because both read
            // ConfigSistema.IdEmpresa.
            this.ConfigSistema = Models.ConfigSistemaModel.Get(1);

            CarregarInventarios(VisualizarEncerrados);
            CarregarAuditoria();

            // Embedded-resource names are built from the default namespace, the folder path and
            // the file name.
            Stream audioFileBeep = this.GetType().Assembly.GetManifestResourceStream("ElreTo.Pages.Home.beep.mp3");
            AudioBeep.Load(audioFileBeep);
            Stream audioFileFail = this.GetType().Assembly.GetManifestResourceStream("ElreTo.Pages.Home.fail.mp3");
            AudioFail.Load(audioFileFail);
            AnmLoadingPesquisa.Animation = Utils.MensagemHelper.LOADING(TertiaryColor);
            // The snackbar starts collapsed and hidden, and ExibirToast grows it from height 0.
            FrmSnackBar.HeightRequest = 0;
            FrmSnackBar.IsVisible = false;
            CarregarPesquisa();
            // Atualizar is not awaited, so the constructor returns while the refresh goes on in
            // the background.
            Atualizar();
        }
        /// <summary>
        /// Shows the inventory tab. The dispatched block hides the count view, clears Inventario,
        /// highlights the inventory frame and clears the selection; the steps below then leave the
        /// open count and reload the list.
        /// </summary>
        private async void Inventario_Clicked(Object sender, EventArgs e)
        {
            object primaryColor = PrimaryColor;
            object secondaryColor = SecondaryColor;
            object tertiaryColor = TertiaryColor;
            object quaternaryColor = QuaternaryColor;
            Device.BeginInvokeOnMainThread(() =>
            {
                this.StkInventarioMercadorias.IsVisible = false;
                this.BtnVoltarInventario.IsVisible = false;
                TipoTela = Tela.Inventario;
                GrdInventario.IsVisible = true;
                GrdAuditoria.IsVisible = false;
                this.GrdPesquisa.IsVisible = false;
                Inventario = null;
                this.BtnEnviarInventario.IsVisible = false;
                BtnFocoScanner.Focus();
                FrmInventario.BackgroundColor = (Color)tertiaryColor;
                FrmAuditoria.BackgroundColor = (Color)primaryColor;
                FrmAjustes.BackgroundColor = (Color)primaryColor;

                LblTituloInventario.TextColor = (Color)secondaryColor;
                BtnPesquisarInventario.BackgroundColor = (Color)quaternaryColor;
                BtnScannerInventario.BackgroundColor = (Color)quaternaryColor;
                ClvInventario.SelectedItem = null;
            });
            // Deixa também o cabeçalho da contagem aberta, que fica sem inventário.
            BtnVoltarInventario_Clicked(sender, e);
            // Reloads with the current closed-inventory filter, so the list matches the Encerrados
            // toggle.
            CarregarInventarios(VisualizarEncerrados);
        }

        /// <summary>
        /// Shows the audit tab, highlights its frame and reloads the audit list each time the tab
        /// is chosen.
        /// </summary>
        private async void Auditoria_Clicked(Object sender, EventArgs e)
        {
            object primaryColor = PrimaryColor;
            object secondaryColor = SecondaryColor;
            object tertiaryColor = TertiaryColor;
            object quaternaryColor = QuaternaryColor;
            // This visibility is set right away, outside the dispatched block, based only on
            // Filtro.
            if (Filtro == "T")
            {
                StkAuditoriaTotalizadores.IsVisible = true;
            }
            else
            {
                StkAuditoriaTotalizadores.IsVisible = false;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                this.StkInventarioMercadorias.IsVisible = false;
                this.BtnVoltarInventario.IsVisible = false;
                TipoTela = Tela.Auditoria;
                GrdInventario.IsVisible = false;
                GrdAuditoria.IsVisible = true;
                GrdPesquisa.IsVisible = false;

                this.BtnEnviarInventario.IsVisible = false;
                BtnFocoScanner.Focus();
                FrmInventario.BackgroundColor = (Color)primaryColor;
                FrmAuditoria.BackgroundColor = (Color)tertiaryColor;
                FrmAjustes.BackgroundColor = (Color)primaryColor;

                LblTituloAuditoria.TextColor = (Color)secondaryColor;
                BtnPesquisarAuditoria.BackgroundColor = (Color)quaternaryColor;
                BtnScannerAuditoria.BackgroundColor = (Color)quaternaryColor;
            });

            CarregarAuditoria();
        }
        /// <summary>
        /// Highlights the settings frame and pushes ConfigPage. While ConfigPage is on top, this
        /// page's OnDisappearing removes the barcode subscription, and OnAppearing adds it back on
        /// return.
        /// </summary>
        private async void BtnAjustes_Tapped(Object sender, EventArgs e)
        {
            object primaryColor = PrimaryColor;
            object secondaryColor = SecondaryColor;
            Device.BeginInvokeOnMainThread(() =>
            {
                this.StkInventarioMercadorias.IsVisible = false;
                this.BtnVoltarInventario.IsVisible = false;
                TipoTela = Tela.Ajustes;
                GrdInventario.IsVisible = false;
                GrdAuditoria.IsVisible = false;
                GrdPesquisa.IsVisible = false;
                this.BtnEnviarInventario.IsVisible = false;
                FrmInventario.BackgroundColor = (Color)primaryColor;
                FrmAuditoria.BackgroundColor = (Color)primaryColor;
                FrmAjustes.BackgroundColor = (Color)secondaryColor;
            });
            // TipoTela stays Ajustes after returning, and every grid is hidden, so scans are
            // ignored until a tab is chosen again.
            await Navigation.PushAsync(new ConfigPage());
        }

        /// <summary>
        /// Public so that other code can reload the inventory list, for example after a count
        /// changes.
        /// </summary>
        public void CarregarInventarios(bool carregarEncerrados)
        {
            IEnumerable<Models.InventarioModel> lista = Models.InventarioModel.Get(ConfigSistema.IdEmpresa, carregarEncerrados);

            ClvInventario.ItemsSource = lista;
            // The empty-state panel replaces the list when the company has no inventories under
            // the current filter.
            if (lista.Any())
            {
                ClvInventario.IsVisible = true;
                StkEmptyInventario.IsVisible = false;
                // Scrolls back to the first inventory after every reload so the top of the list is
                // in view.
                ClvInventario.ScrollTo(lista.First(), ScrollToPosition.MakeVisible, animate: false);
            }
            else
            {
                ClvInventario.IsVisible = false;
                StkEmptyInventario.IsVisible = true;
            }
        }

        /// <summary>
        /// Loads every audit entry; this query takes no company argument. The send button is
        /// enabled only when at least one entry exists, and is otherwise dimmed to half opacity.
        /// </summary>
        private void CarregarAuditoria()
        {
            IEnumerable<Models.MercadoriaAuditoria> lista = Models.MercadoriaAuditoria.Get();

            ClvAuditoria.ItemsSource = lista;
            if (lista.Any())
            {
                BtnEnviar.IsEnabled = true;
                BtnEnviar.Opacity = 1;
                ClvAuditoria.IsVisible = true;
                StkEmptyAuditoria.IsVisible = false;
                ClvAuditoria.ScrollTo(lista.First(), ScrollToPosition.MakeVisible, animate: false);
            }
            else
            {
                BtnEnviar.IsEnabled = false;
                BtnEnviar.Opacity = 0.5;
                ClvAuditoria.IsVisible = false;
                StkEmptyAuditoria.IsVisible = true;
            }
        }

        /// <summary>
        /// Runs the catalogue query on a thread-pool thread, gives each item the theme colours,
        /// then binds the list on the main thread, which is the only place the view may be touched.
        /// </summary>
        private void CarregarPesquisa()
        {
            Task.Run(() =>
            {
                MercadoriaLista = Models.MercadoriaModel.Get(ConfigSistema.IdEmpresa);
                // The colours come from the values OnAppearing read from the application
                // resources.
                MercadoriaLista.ForEach(c => c.CorFundo = (System.Drawing.Color)PrimaryColor);
                MercadoriaLista.ForEach(c => c.CorTexto = (System.Drawing.Color)PrimaryTextColor);
                Device.BeginInvokeOnMainThread(() =>
                {
                    LtvMercadoria.ItemsSource = MercadoriaLista;
                    // Clears any selection left over from the previous list.
                    LtvMercadoria.SelectedItem = null;
                });
            });
        }

        /// <summary>
        /// Shows a snackbar for about 2.8 s: the height grows from 0 to 55, or to 65 when there is
        /// an auxiliary line, over 400 ms, then holds for 2 s, then shrinks to 0 over 400 ms and
        /// hides. Callers do not wait for it.
        /// </summary>
        private async void ExibirToast(string text, string textAux = "")
        {
            await Task.Run(async () =>
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // A null or empty auxiliary text hides the second label, which keeps the bar
                    // at the shorter height.
                    if (string.IsNullOrEmpty(textAux))
                    {
                        LblAuxiliarSnackBar.Text = string.Empty;
                        LblAuxiliarSnackBar.IsVisible = false;
                    }
                    else
                    {
                        LblAuxiliarSnackBar.Text = textAux;
                        LblAuxiliarSnackBar.IsVisible = true;
                    }
                    FrmSnackBar.HeightRequest = 0;
                    FrmSnackBar.IsVisible = true;
                    LblSnackBar.Text = text;
                    double _size = 55;
                    if (LblAuxiliarSnackBar.IsVisible)
                    {
                        _size = 65;
                    }
                    await Task.WhenAll(new List<Task>
                    {
                        FrmSnackBar.HeightTo(_size, 400, Easing.Linear)
                    });
                });
                // The wait runs off the main thread, between the two dispatched blocks, so the UI
                // keeps responding.
                await Task.Delay(2000);
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Task.WhenAll(new List<Task>
                    {
                        FrmSnackBar.HeightTo(0, 400, Easing.Linear)
                    });
                    // Height and visibility are reset so the next call starts from a collapsed
                    // bar.
                    FrmSnackBar.HeightRequest = 0;
                    FrmSnackBar.IsVisible = false;
                });
            });
        }

        /// <summary>
        /// Reads the eight theme colours each time the page appears, so changes made on ConfigPage
        /// apply on return. A missing resource key makes the indexer throw.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            PrimaryColor = (Color)Application.Current.Resources["PrimaryColor"];
            PrimaryTextColor = (Color)Application.Current.Resources["PrimaryTextColor"];
            SecondaryColor = (Color)Application.Current.Resources["SecondaryColor"];
            SecondaryTextColor = (Color)Application.Current.Resources["SecondaryTextColor"];
            TertiaryColor = (Color)Application.Current.Resources["TertiaryColor"];
            TertiaryTextColor = (Color)Application.Current.Resources["TertiaryTextColor"];
            QuaternaryColor = (Color)Application.Current.Resources["QuaternaryColor"];
            QuaternaryTextColor = (Color)Application.Current.Resources["QuaternaryTextColor"];

            // The platform IApplication service recolours the navigation bar with SecondaryColor.
            DependencyService.Get<Utils.Interfaces.IApplication>().AlterarCorNavBar(SecondaryColor);
            // Scan routing: on the audit tab with no popup open, the scan goes to
            // PesquisarAuditoria. On the inventory tab with a count open, it goes to the count.
            // Otherwise, if the search grid is showing, it fills the search box. In any other case
            // it is dropped.
            MessagingCenter.Subscribe<Application, string>(Application.Current, "BarCode", async (sender, valor) =>
            {
                // Audit scans are ignored while any popup is open.
                if (TipoTela == Tela.Auditoria && !PopupNavigation.Instance.PopupStack.Any())
                {
                    valor = Utils.Extensions.StringExtensions.ToNumbers(valor);
                    PesquisarAuditoria(valor);
                }
                else if (Tela.Inventario == TipoTela && BtnVoltarInventario.IsVisible)
                {
                    // Drops the scan while a popup is open, when the value is null or empty, or
                    // while the previous scan is still being handled.
                    if (PopupNavigation.Instance.PopupStack.Any() || string.IsNullOrEmpty(valor) || IsScanning)
                    {
                        return;
                    }
                    // IsScanning is set before the first await, so a message that arrives during
                    // the awaits below is dropped.
                    IsScanning = true;
                    BtnFocoScanner.Focus();
                    valor = Utils.Extensions.StringExtensions.ToNumbers(valor);
                    // The lookup takes FlagDigitoVerificador into account. When several products
                    // match, the first one is used.
                    IEnumerable<Models.MercadoriaModel> lista = Models.MercadoriaModel.GetByCodigoBarras(ConfigSistema.IdEmpresa, ConfigSistema.FlagDigitoVerificador, valor);
                    if (lista != null && lista.Any())
                    {
                        Models.MercadoriaModel mercadoria = lista.First();
                        // An existing line for this inventory, count, product and variation is
                        // reused, so repeated scans add to one line.
                        Models.MercadoriaInventario _item = Models.MercadoriaInventario.GetMercadoria(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual, mercadoria.IdMercadoria, mercadoria.IdMercadoriaVariacao);
                        // A new line takes the next sequence number in this count and starts at
                        // Qtd 0. It keeps its default Id, which the save below checks to choose
                        // Insert.
                        if (_item == null)
                        {
                            _item = new Models.MercadoriaInventario();
                            _item.IdEmpresa = mercadoria.IdEmpresa;
                            _item.IdInventario = Inventario.Id;
                            _item.IdContagem = Inventario.ContagemAtual;
                            _item.IdUsuario = ConfigSistema.IdUsuario;
                            _item.IdMercadoria = mercadoria.IdMercadoria;
                            _item.IdMercadoriaVariacao = mercadoria.IdMercadoriaVariacao;
                            _item.Descricao = mercadoria.Descricao;
                            _item.IdSequencia = Models.MercadoriaInventario.GetNextIdSequencia(ConfigSistema.IdEmpresa, Inventario.Id, Inventario.ContagemAtual);
                            _item.CodigoBarras = mercadoria.CodigoBarras;
                            _item.Qtd = 0;
                            _item.FlagExcluido = false;
                        }
                        Models.MercadoriaInventario item = _item;
                        // Fast mode adds one unit with no popup. For example, Qtd 2 becomes 3, and
                        // the toast shows "Qtd: 3.000" in the N3 format of the current culture.
                        if (CbxModoRapido.IsChecked)
                        {
                            item.Qtd = item.Qtd + 1;
                            item.DataHora = System.DateTime.Now;
                            // Clearing FlagEnviado marks the changed line to be sent again.
                            item.FlagEnviado = false;
                            // An Id of 0 means the row is not stored yet, so it is inserted;
                            // otherwise InsertOrReplace overwrites the stored row.
                            if (item.Id == 0) Utils.SQLiteHelper.Insert(item); else Utils.SQLiteHelper.InsertOrReplace(item);
                            AudioBeep.Play();
                            Vibration.Vibrate();
                            ExibirToast(item.Descricao ?? "", "Qtd: " + item.Qtd.ToString("N3"));
                            CarregarMercadoriasInventario();
                            // The 500 ms pause before accepting the next scan keeps one trigger
                            // press from counting twice.
                            await Task.Delay(500);
                            IsScanning = false;
                            return;
                        }
                        else
                        {
                            // Normal mode opens the entry popup with a quantity of 1, waits for
                            // PopupClosedTask and then removes the popup. Only a finished entry
                            // reloads the list; a cancelled one falls through to the shared delay
                            // below.
                            InventarioLancamentoPopup lancamento = new InventarioLancamentoPopup(Inventario.Id, Inventario.ContagemAtual, mercadoria, 1, false);
                            await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, lancamento, true);
                            await lancamento.PopupClosedTask;
                            await Rg.Plugins.Popup.Extensions.NavigationExtension.RemovePopupPageAsync(Navigation, lancamento, true);
                            if (lancamento.Finished)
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
                        // When no product matches, the failure sound plays and the device
                        // vibrates.
                        AudioFail.Play();
                        Vibration.Vibrate();
                    }
                    // Reached after a cancelled popup or an unknown barcode.
                    await Task.Delay(500);
                    IsScanning = false;
                }
                else if (GrdPesquisa.IsVisible)
                {
                    // The search box gets the raw scanned value, not passed through ToNumbers.
                    EtrPesquisa.Text = valor;
                }
            });
        }

        /// <summary>
        /// Removing the subscription stops scans from being handled while the page is hidden, and
        /// stops repeated appearances from stacking handlers.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<Application, string>(Application.Current, "BarCode");
        }

        /// <summary>
        /// Columns are floor(width / 200), with at least 2. A width of 650 gives 3.25, so 3
        /// columns; a width of 380 gives 1.9, so 2 columns. Non-positive widths leave the layout
        /// unchanged.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            double largura = width / 200;
            if (largura > 0)
            {
                int quantidade = (int)Math.Floor(largura);
                if (quantidade > 2)
                {
                    ClvInventario.ItemsLayout = new GridItemsLayout(quantidade, ItemsLayoutOrientation.Vertical);
                }
                else
                {
                    ClvInventario.ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical);
                }
            }
        }

        /// <summary>
        /// Public handler for the manual refresh; it takes the same path the constructor starts.
        /// </summary>
        public void AtualizarClicked(object sender, System.EventArgs e)
        {
            Atualizar();
        }

        /// <summary>
        /// Picks the MeuERP sync or the generic sync. MeuERP accepts only SUCESSO, while the
        /// generic sync also accepts NAO_ENCONTRADO. On any other result it shows an error and
        /// stops, so DataAtualizacaoCadastros and the search catalogue stay as they were.
        /// </summary>
        private async void Atualizar()
        {
            await Task.Run(async () =>
            {
                Utils.Logger.Info(this, "Inicio atualizacao de cadastros");
                if (ConfigSistema.TipoIntegracao == (int)Utils.Definicao.TipoIntegracao.MeuERP)
                {
                    int retorno = await Utils.SQLiteHelper.AtualizarDadosMeuErp(ConfigSistema);
                    if (retorno != Utils.Definicao.SUCESSO)
                    {
                        await Utils.MensagemHelper.ExibirMensagem(this, "Não foi possível atualizar os dados, tente novamente mais tarde.", "Falha ao atualizar dados!", "Ok", string.Empty, AlertLevel.Error);
                        return;
                    }
                }
                else
                {
                    int retorno = await Utils.SQLiteHelper.AtualizarDados(ConfigSistema);
                    if (retorno != Utils.Definicao.SUCESSO && retorno != Utils.Definicao.NAO_ENCONTRADO)
                    {
                        await Utils.MensagemHelper.ExibirMensagem(this, "Não foi possível atualizar os dados, tente novamente mais tarde.", "Falha ao atualizar dados!", "Ok", string.Empty, AlertLevel.Error);
                        return;
                    }
                }

                // Puts the page back on the inventory list and leaves any open count, since the
                // refreshed catalogue may not match the lists on screen.
                // This runs on the Task.Run thread, so the tab change, which reloads the list, goes
                // to the main thread.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    Inventario_Clicked(this, EventArgs.Empty);
                });
                BtnVoltarInventario_Clicked(this, EventArgs.Empty);
                // The refresh time is recorded only after a sync is accepted. The record is saved
                // and then read again, so ConfigSistema matches the stored row.
                ConfigSistema.DataAtualizacaoCadastros = DateTime.Now;
                Utils.SQLiteHelper.InsertOrReplace(ConfigSistema);
                ConfigSistema = Models.ConfigSistemaModel.Get(1);
                // Rebuilds the search catalogue from the refreshed data.
                CarregarPesquisa();
                Utils.Logger.Info(this, "Fim atualizacao de cadastros");
                // A short pause before the success toast.
                await Task.Delay(300);
                ExibirToast("Dados atualizados com sucesso!", string.Empty);
            });
        }

        /// <summary>
        /// Flips the closed-inventory filter. The icon and label name the action the next tap will
        /// take: while closed inventories are shown, they offer "Ocultar Encerrados". The list is
        /// then reloaded with the new filter.
        /// </summary>
        private void BtnEncerrados_Tapped(object sender, EventArgs e)
        {
            VisualizarEncerrados = !VisualizarEncerrados;
            if (VisualizarEncerrados)
            {
                string icone_ocultar = Application.Current.Resources["ocultar"] as string;
                ImgFiltroEncerrados.Source = new FontImageSource { FontFamily = "icons", Glyph = icone_ocultar, Size = 96, Color = TertiaryTextColor };
                lblFiltroEncerrados.Text = "Ocultar Encerrados";
            }
            else
            {
                string icone_ocultar = Application.Current.Resources["exibir"] as string;
                ImgFiltroEncerrados.Source = new FontImageSource { FontFamily = "icons", Glyph = icone_ocultar, Size = 96, Color = TertiaryTextColor };
                lblFiltroEncerrados.Text = "Exibir Encerrados";
            }
            CarregarInventarios(VisualizarEncerrados);
        }
    }
}
