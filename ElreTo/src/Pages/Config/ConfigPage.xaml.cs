/*
 * Settings page with two panels chosen by TipoTela: a Cymeria panel for server and database
 * connection data, and a MeuErp panel for the company found by API code or by CNPJ/CPF and e-mail.
 * The constructor loads configuration row 1 and the stored company into the entries, and later
 * steps edit the in-memory ConfigSistema and the private company fields until a save writes them
 * to SQLite. Both saves first ask for the support password, and QR scans fill the entries before
 * running the same save or download path as the buttons. The private Id, CodigoAPI and CnpjCpf
 * fields are shared with the other part of this class, which fills them from the MeuErp lookup.
 */
using ElreTo.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ElreTo.Utils;
using ElreTo.Utils.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json.Linq;
using ElreTo.WS;
using ElreTo.Pages.Comum;
using System.Collections.Generic;
using System.Linq;
using ZXing.Mobile;
using ZXing;
using static ElreTo.Utils.Definicao;
using static ElreTo.Utils.PessoaUtil;

namespace ElreTo.Pages.Config
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigPage : ContentPage
    {
        /// <summary>
        /// Last allocated size, kept so OnSizeAllocated can skip layout passes that bring no
        /// change.
        /// </summary>
        private double lastWidth = 0;
        private double lastHeight = 0;
        /// <summary>
        /// Set only by a company download or by the stored company; BtnSalvarMeuErp_Tapped treats 0
        /// as "no company downloaded yet".
        /// </summary>
        private int? IdOrganizacao { get; set; }
        private int IdEmpresa { get; set; }
        private string CodigoAPI { get; set; }
        private string CnpjCpf { get; set; }
        private ConfigSistemaModel ConfigSistema { get; set; }
        /// <summary>
        /// Selected panel: 1 is Cymeria, 2 is MeuErp. It starts at 1 and changes only when a panel
        /// is actually switched.
        /// </summary>
        private int TipoTela = 1;
        public ConfigPage()
        {
            InitializeComponent();
            Logger.AberturaPagina(nameof(ConfigPage));
            BindingContext = this;
            // The configuration is kept in a single row with id 1, and Iniciar dereferences it at
            // once.
            ConfigSistema = ConfigSistemaModel.Get(1);
            Iniciar();
        }

        /// <summary>
        /// Copies the saved configuration, serial and stored company into the entries.
        /// SalvarCymeria calls it again after companies are refreshed so the fields show the new
        /// data.
        /// </summary>
        private void Iniciar()
        {
            etrIP.Text = ConfigSistema.Host;
            // An empty database host falls back to the application host, so both entries start
            // equal on a fresh configuration.
            etrIPDB.Text = String.IsNullOrEmpty(ConfigSistema.HostDB) ? ConfigSistema.Host : ConfigSistema.HostDB;
            etrNomeDB.Text = ConfigSistema.NomeDB;
            etrUsuarioDB.Text = ConfigSistema.Usuario;
            etrSenhaDB.Text = ConfigSistema.Senha;
            etrNumeroSerie.Text = LicencaModel.GetSerial();
            EmpresaModel empresa = EmpresaModel.Get();
            // With no stored company the company fields and entries keep their current values.
            if (empresa != null)
            {
                IdOrganizacao = empresa.IdOrganizacao;
                IdEmpresa = empresa.IdEmpresa;
                CodigoAPI = empresa.CodigoApi;
                etrCodigoAPI.Text = CodigoAPI;
                CnpjCpf = empresa.CnpjCpf;
                etrCnpjCpf.Text = CnpjCpf;
                etrFantasia.Text = empresa.Fantasia;
                etrRazaoSocial.Text = empresa.RazaoSocial;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Sizes are compared after rounding, so a change below half a unit counts as no
            // change; in that case even base.OnSizeAllocated is skipped.
            if (Math.Round(width) == Math.Round(lastWidth) && Math.Round(height) == Math.Round(lastHeight)) return;

            base.OnSizeAllocated(width, height);

            lastHeight = height;
            lastWidth = width;

            // The MeuErp panel is chosen here rather than in the constructor because the buttons'
            // X and Y are only known after layout; the highlight frame jumps with a zero-length
            // animation.
            if (ConfigSistema.TipoIntegracao == Convert.ToInt32(TipoIntegracao.MeuERP))
            {
                TipoTela = 2;
                StkMeuErp.IsVisible = true;
                StkCymeria.IsVisible = false;
                frmSelecionado.TranslateTo(BtnMeuErp.X, BtnMeuErp.Y, 0);
            }
        }
        /// <summary>
        /// Runs a connection test with the Host, HostDB and NomeDB entries copied into the
        /// in-memory configuration without saving it, then reports the reply's Status.
        /// </summary>
        private async void Testar()
        {
            await MensagemHelper.ExibirLoading("Conectando...");
            ConfigSistema.Host = etrIP.Text;
            ConfigSistema.HostDB = etrIPDB.Text;
            ConfigSistema.NomeDB = etrNomeDB.Text;
            ConfigSistema.TipoIntegracao = (int)TipoIntegracao.Cymeria;
            Logger.Info(this, $"testar: IP: {etrIP.Text} -> HostDB: {etrIPDB.Text} -> NomeDB: {etrNomeDB.Text} -> UsuarioDB: {etrUsuarioDB.Text}");
            ServiceWrapper serviceWrapper = new ServiceWrapper(ConfigSistema, "");
            // The test result comes only from this reply; the loading indicator is hidden before
            // any message is shown.
            string retorno = await serviceWrapper.Get(ConfigSistema.Host, "/v2/conexao/teste");
            Logger.Info(this, $"testar: retorno: {retorno}");
            await MensagemHelper.OcultarLoading();

            // A reply that is not JSON (NAO_ENCONTRADO, FALHA, a page from another server) or has
            // no Status is a failed test too.
            string status = null;
            try
            {
                status = JObject.Parse(retorno)["Status"]?.Value<string>();
            }
            catch (Exception) { }

            // Success requires a non-empty reply whose JSON Status is exactly "SUCESSO"; any other
            // value, including a missing one, shows the failure causes.
            if (retorno.Length == 0 || !"SUCESSO".Equals(status))
            {
                await MensagemHelper.ExibirMensagem(this, MensagemHelper.FALHA_POSSIVEIS_CAUSAS, MensagemHelper.TITULO_FALHA_CONECTAR, "Ok", "", AlertLevel.Error);
                return;
            }
            await MensagemHelper.ExibirMensagem(this, string.Empty, "Conectado com sucesso!", "Ok", "", AlertLevel.Ok);
        }

        public async void BtnTestar_Tapped(object sender, EventArgs e)
        {
            if (!await VerificarInformacoesCymeria())
                return;

            Testar();
        }

        /// <summary>
        /// Scans a QR code holding the Cymeria settings. The scanner popup is pushed and removed on
        /// the main thread, while the wait on PopupClosedTask runs on a worker thread.
        /// </summary>
        private async void BtnQrCodeCymeria_Tapped(object sender, EventArgs e)
        {
            await Task.Run(async () =>
            {
                // The short delay lets the tap finish before the scanner popup is opened.
                await Task.Delay(200);
                MobileBarcodeScanningOptions options;
                options = new MobileBarcodeScanningOptions
                {
                    AutoRotate = true,
                    UseFrontCameraIfAvailable = false,
                    TryHarder = true,
                    TryInverted = true,
                    DisableAutofocus = false,
                    PossibleFormats = new List<BarcodeFormat>() { BarcodeFormat.QR_CODE },
                    CameraResolutionSelector = DependencyService.Get<IApplication>().CameraResolutionSelectorDelegateImplementation,
                };
                ScannerPage scannerPage = new ScannerPage(options, "Escaneie o QR Code!");
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Navigation.PushPopupAsync(scannerPage);
                });
                await scannerPage.PopupClosedTask;

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Navigation.RemovePopupPageAsync(scannerPage);
                });

                // A cancelled scan or an empty result leaves the entries untouched.
                if (scannerPage.Confirmado && !String.IsNullOrEmpty(scannerPage.Result))
                {
                    // Expected layout is at least five key=value parts separated by semicolons, in
                    // the order host, database host, database name, user and password; keys are
                    // not checked, only position.
                    string[] config = scannerPage.Result.Split(';');
                    // Every one of the first five parts must contain "=", otherwise the scan is
                    // ignored with no message. Extra parts after the fifth are ignored.
                    if (config.Length >= 5 && config.Take(5).All(c => c.Contains("=")))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Split('=')[1] keeps only the text between the first and second "=",
                            // so a value containing "=" is cut at that sign.
                            etrIP.Text = config[0].Split('=')[1];
                            etrIPDB.Text = config[1].Split('=')[1];
                            etrNomeDB.Text = config[2].Split('=')[1];
                            etrUsuarioDB.Text = config[3].Split('=')[1];
                            etrSenhaDB.Text = config[4].Split('=')[1];
                            // Saving from a scan still asks for the support password, as the save
                            // button does.
                            SalvarCymeria(true);
                        });
                    }
                }
            });
        }

        public void BtnSalvarCymeria_Tapped(object sender, EventArgs e)
        {
            SalvarCymeria(true);
        }

        /// <summary>
        /// Validates the entries, optionally checks the support password, writes every Cymeria
        /// field to the configuration row and then refreshes the company list from the server.
        /// </summary>
        private async void SalvarCymeria(bool ExibirSenha)
        {
            if (!await VerificarInformacoesCymeria())
                return;

            if (ExibirSenha)
            {
                EntryPage entryPage = await MensagemHelper.ExibirEntry(this, Keyboard.Default, "Senha do Suporte", "", true);
                if (!entryPage.Confirmado)
                    return;

                // The expected password is the fixed prefix, a dot and the current date formatted
                // "yydd", that is two-digit year followed by two-digit day of the month;
                // surrounding spaces in the typed text are trimmed.
                if (!($"<SENHA_SUPORTE>.{DateTime.Now.Date.ToString("yydd")}").Equals(entryPage.Result.Trim()))
                {
                    await MensagemHelper.ExibirMensagem(this, MensagemHelper.SENHA_INCORRETA, MensagemHelper.TITULO_SENHA_INCORRETA, "Ok", "", AlertLevel.Error);
                    return;
                }
            }
            Logger.Info(this, $"salvar: IP: {etrIP.Text} -> HostDB: {etrIPDB.Text} -> NomeDB: {etrNomeDB.Text}");
            ConfigSistema.Host = etrIP.Text;
            ConfigSistema.HostDB = etrIPDB.Text;
            ConfigSistema.NomeDB = etrNomeDB.Text;
            ConfigSistema.Usuario = etrUsuarioDB.Text;
            ConfigSistema.Senha = etrSenhaDB.Text;
            ConfigSistema.TipoIntegracao = (int)TipoIntegracao.Cymeria;
            SQLiteHelper.InsertOrReplace(ConfigSistema);
            await MensagemHelper.ExibirMensagem(this, "As configurações de acesso foram salvas com sucesso.", "Configurações salvas!", "Ok", "", AlertLevel.Ok);
            // The row is read back so the company refresh uses exactly what was stored.
            ConfigSistema = ConfigSistemaModel.Get(1);

            // TipoIntegracao was just set to Cymeria, so this return is reached when the row
            // cannot be read back.
            if (ConfigSistema == null || ConfigSistema.TipoIntegracao == Convert.ToInt32(TipoIntegracao.MeuERP))
                return;

            await MensagemHelper.ExibirLoading("Atualizando empresas...");
            // Any result other than SUCESSO shows a failure and leaves the configuration without a
            // company id.
            var retorno = await SQLiteHelper.AtualizarEmpresas(ConfigSistema);

            if (retorno != SUCESSO)
            {
                await MensagemHelper.OcultarLoading();
                await MensagemHelper.ExibirMensagem(this, "Não foi possível atualizar o cadastro das empresas, tente novamente mais tarde.", "Falha ao atualizar as empresas!", "Ok", "", AlertLevel.Error);
                return;
            }
            EmpresaModel empr = EmpresaModel.Get();
            if (empr != null)
            {
                // The configuration takes the id of the company EmpresaModel.Get returns after the
                // refresh, then the row is saved again.
                ConfigSistema.IdEmpresa = empr.IdEmpresa;
                SQLiteHelper.InsertOrReplace(ConfigSistema);
            }
            Iniciar();
            await MensagemHelper.OcultarLoading();
        }

        /// <summary>
        /// Checks the five Cymeria entries in screen order; the first empty one shows its own
        /// warning and returns false, so later fields are not checked.
        /// </summary>
        private async Task<bool> VerificarInformacoesCymeria()
        {
            if (String.IsNullOrEmpty(etrIP.Text))
            {
                await MensagemHelper.ExibirMensagem(this, "Informe o IP ou Host e tente novamente.", MensagemHelper.TITULO_FALHA_CONFIGURACAO, "Ok", "", AlertLevel.Warning);
                return false;
            }

            if (String.IsNullOrEmpty(etrIPDB.Text))
            {
                await MensagemHelper.ExibirMensagem(this, "Informe o IP ou Host do banco de dados e tente novamente.", MensagemHelper.TITULO_FALHA_CONFIGURACAO, "Ok", "", AlertLevel.Warning);
                return false;
            }

            if (String.IsNullOrEmpty(etrNomeDB.Text))
            {
                await MensagemHelper.ExibirMensagem(this, "Informe o nome do banco de dados e tente novamente.", MensagemHelper.TITULO_FALHA_CONFIGURACAO, "Ok", "", AlertLevel.Warning);
                return false;
            }

            if (String.IsNullOrEmpty(etrUsuarioDB.Text))
            {
                await MensagemHelper.ExibirMensagem(this, "Informe o usuário do banco de dados e tente novamente.", MensagemHelper.TITULO_FALHA_CONFIGURACAO, "Ok", "", AlertLevel.Warning);
                return false;
            }

            if (String.IsNullOrEmpty(etrSenhaDB.Text))
            {
                await MensagemHelper.ExibirMensagem(this, "Informe a senha do banco de dados e tente novamente.", MensagemHelper.TITULO_FALHA_CONFIGURACAO, "Ok", "", AlertLevel.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves the MeuErp company and switches the configuration to MeuERP integration after
        /// three checks and the support password.
        /// </summary>
        private async void BtnSalvarMeuErp_Tapped(object sender, EventArgs e)
        {
            if (IdOrganizacao == 0)
            {
                await MensagemHelper.ExibirMensagem(this, "Verifique se as informações preenchidas estão corretas e realize o download da empresa antes de salvar.", "Preencha as informações corretamente!", "Ok", "", AlertLevel.Error);
                return;
            }
            if (String.IsNullOrEmpty(CodigoAPI))
            {
                await MensagemHelper.ExibirMensagem(this, "Verifique se o código API informado é válido e tente novamente.", "Código API inválido!", "Ok", "", AlertLevel.Error);
                return;
            }
            // The CNPJ/CPF entry must still match the one that came with the downloaded company,
            // so editing it after a download forces a new download before saving.
            if (!CnpjCpf.Trim().Equals(etrCnpjCpf.Text.Trim()))
            {
                await MensagemHelper.ExibirMensagem(this, "Baixe os dados da empresa e tente novamente.", "CNPJ/CPF não corresponde ao código API!", "Ok", "", AlertLevel.Error);
                return;
            }
            EntryPage entryPage = await MensagemHelper.ExibirEntry(this, Keyboard.Default, "Senha do Suporte", "", true);
            if (!entryPage.Confirmado)
                return;

            if (!($"<SENHA_SUPORTE>.{DateTime.Now.Date.ToString("yydd")}").Equals(entryPage.Result.Trim()))
            {
                await MensagemHelper.ExibirMensagem(this, MensagemHelper.SENHA_INCORRETA, MensagemHelper.TITULO_SENHA_INCORRETA, "Ok", "", AlertLevel.Error);
                return;
            }
            // The configuration is changed in memory only after every check and the password have
            // passed.
            ConfigSistema.TipoIntegracao = (int)TipoIntegracao.MeuERP;
            ConfigSistema.IdEmpresa = IdEmpresa;
            // An existing company object is reused so its other fields keep their values.
            EmpresaModel empresa = EmpresaModel.Get() ?? new EmpresaModel();
            empresa.IdOrganizacao = IdOrganizacao;
            empresa.IdEmpresa = IdEmpresa;
            empresa.CodigoApi = CodigoAPI;
            empresa.CnpjCpf = etrCnpjCpf.Text;
            empresa.Fantasia = etrFantasia.Text;
            empresa.RazaoSocial = etrRazaoSocial.Text;
            // All stored companies are deleted before the insert, leaving this one as the only
            // company row.
            EmpresaModel.Excluir();
            SQLiteHelper.InsertOrReplace(empresa);
            SQLiteHelper.InsertOrReplace(ConfigSistema);
            await MensagemHelper.ExibirMensagem(this, "As informações da empresa foram salvas com sucesso.", "Empresa salva!", "Ok", "", AlertLevel.Ok);
        }

        /// <summary>
        /// Starts a download by API code; an empty entry stops with a message, while surrounding
        /// spaces are passed on unchanged.
        /// </summary>
        private async void btnBaixarCodigoAPIClicked(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(etrCodigoAPI.Text))
            {
                await MensagemHelper.ExibirMensagem(this, "Informe um código de integração API válido e tente novamente.", "Informe o código de integração API!", "Ok", "", AlertLevel.Error);
                return;
            }
            CarregarDadosAPI(etrCodigoAPI.Text);
        }
        private async void btnBaixarCNPJCPFClicked(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(etrCnpjCpf.Text))
            {
                await MensagemHelper.ExibirMensagem(this, "Informe um CNPJ/CPF válido e tente novamente.", "Informe o CNPJ/CPF!", "Ok", "", AlertLevel.Error);
                return;
            }
            // The length of the raw text picks the check: 11 characters is validated as a CPF, 14
            // as a CNPJ, any other length is rejected.
            int tamanho = etrCnpjCpf.Text.Length;
            if (tamanho == 11)
            {
                if (!ValidarCPF(etrCnpjCpf.Text))
                {
                    await MensagemHelper.ExibirMensagem(this, "O CPF informado não é válido, informe um CPF válido e tente novamente.", "CPF inválido!", "Ok", "", AlertLevel.Error);
                    return;
                }
            }
            else if (tamanho == 14)
            {
                if (!ValidarCNPJ(etrCnpjCpf.Text))
                {
                    await MensagemHelper.ExibirMensagem(this, "O CNPJ informado não é válido, informe um CNPJ válido e tente novamente.", "CNPJ/CPF inválido!", "Ok", "", AlertLevel.Error);
                    return;
                }
            }
            else
            {
                await MensagemHelper.ExibirMensagem(this, "O CNPJ/CPF informado não é válido, informe um CNPJ/CPF válido e tente novamente.", "CNPJ/CPF inválido!", "Ok", "", AlertLevel.Error);
                return;
            }
            // The administrator e-mail is asked only for a lookup by CNPJ/CPF; cancelling the
            // prompt stops without a message.
            EntryPage entryPage = await MensagemHelper.ExibirEntry(this, Keyboard.Email, "E-mail do administrador", "", false);
            if (entryPage.Confirmado)
            {
                if (!EmailUtil.Valido(entryPage.Result))
                {
                    await MensagemHelper.ExibirMensagem(this, "O e-mail informado não é válido, informe um endereço de e-mail válido e tente novamente.", "E-mail inválido!", "Ok", "", AlertLevel.Error);
                    return;
                }
                // The e-mail is stored in Account before the download, whatever its result.
                Account.Email = entryPage.Result;
                CarregarDadosAPI(cnpjCpf: etrCnpjCpf.Text, email: entryPage.Result);
            }
        }

        private async void btnCopiarNumeroSerieClicked(object sender, EventArgs e)
        {
            await Clipboard.SetTextAsync(etrNumeroSerie.Text);
            ToastHelper.Show(this, "Número de série copiado com sucesso!", 2000);
        }

        /// <summary>
        /// Downloads the company by API code, or by CNPJ/CPF and e-mail when the code is empty, and
        /// fills the company fields. It runs on a worker thread and switches to the main thread
        /// only to update entries.
        /// </summary>
        private async void CarregarDadosAPI(string codigoAPI = "", string cnpjCpf = "", string email = "")
        {
            await MensagemHelper.ExibirLoading("Carregando...");
            await Task.Run(async () =>
            {
                ServiceWrapper serviceWrapper = new ServiceWrapper(ConfigSistema, "");
                // Parameters are sent as name and value pairs in sequence, so the empty values of
                // the unused lookup are sent too.
                string[] parametros = { CODIGO_INTEGRACAO_API, codigoAPI, CNPJ_CPF, cnpjCpf, EMAIL_API, email };
                HttpResponseMessage response = await serviceWrapper.GetNoCrypt(ConfigSistema.Host, API_EMPRESA, parametros);
                // The loading indicator is hidden before the status is checked, so each outcome
                // below shows without it.
                await MensagemHelper.OcultarLoading();

                // 401 maps to an authentication failure, 404 to a CNPJ not registered, 406 to no
                // internet while validating; any status other than 200 or 204 is a generic
                // failure. These messages are not awaited.
                if (((int)response.StatusCode) == 401)
                    MensagemHelper.ExibirMensagem(this, MensagemHelper.FALHA_AUTENTICACAO, MensagemHelper.TITULO_FALHA_AUTENTICACAO, "Ok", "", AlertLevel.Error);
                else if (((int)response.StatusCode) == 404)
                    MensagemHelper.ExibirMensagem(this, MensagemHelper.CNPJ_NAO_CADASTRADO, MensagemHelper.TITULO_CNPJ_NAO_CADASTRADO, "Ok", "", AlertLevel.Warning);
                else if (((int)response.StatusCode) == 406)
                    MensagemHelper.ExibirMensagem(this, MensagemHelper.SEM_INTERNET_AO_VALIDAR, MensagemHelper.TITULO_SEM_INTERNET_AO_VALIDAR, "Ok", "", AlertLevel.Warning);
                else if (((int)response.StatusCode) != 200 && ((int)response.StatusCode) != 204)
                    MensagemHelper.ExibirMensagem(this, MensagemHelper.FALHA_RECUPERAR_CODIGO_API, MensagemHelper.TITULO_FALHA_RECUPERAR_CODIGO_API, "Ok", "", AlertLevel.Error);
                else
                {
                    string resultado = await response.Content.ReadAsStringAsync();
                    Logger.Info(this, "-CarregarDadosAPI- " + resultado);
                    // A 204 or any empty body ends here with no message and no fields changed.
                    if (String.IsNullOrEmpty(resultado))
                        return;

                    JObject obj = JObject.Parse(resultado);

                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        // An empty cnpjCpf means the lookup was by API code: the CNPJ/CPF entry is
                        // filled and the licence type updated. Otherwise the code entry is filled
                        // and a licence is generated from CNPJ/CPF, API code and serial.
                        if (String.IsNullOrEmpty(cnpjCpf))
                        {
                            etrCnpjCpf.Text = obj["CnpjCpf"].Value<string>();
                            LicencaModel.AtualizarTipo(Convert.ToInt32(obj["TipoLicenca"].Value<string>()));
                        }
                        else
                        {
                            etrCodigoAPI.Text = obj["CodigoIntegracaoApi"].Value<string>();
                            LicencaModel.Gerar(etrCnpjCpf.Text, obj["CodigoIntegracaoApi"].Value<string>(), etrNumeroSerie.Text);
                        }
                        // These fields are what BtnSalvarMeuErp_Tapped checks and saves, so a
                        // completed download is what enables the save.
                        IdOrganizacao = obj["IdOrganizacao"].Value<int>();
                        IdEmpresa = obj["IdEmpresasOrganizacao"].Value<int>();
                        CodigoAPI = obj["CodigoIntegracaoApi"].Value<string>();
                        CnpjCpf = obj["CnpjCpf"].Value<string>();
                        etrFantasia.Text = obj["Fantasia"].Value<string>();
                        etrRazaoSocial.Text = obj["RazaoSocial"].Value<string>();
                    });
                }
            });
        }
        
        /// <summary>
        /// Switches to the Cymeria panel; the highlight frame slides over 150 ms, and a tap on the
        /// panel already shown does nothing.
        /// </summary>
        private void BtnCymeria_Clicked(object sender, EventArgs e)
        {
            if (TipoTela != 1)
            {
                TipoTela = 1;
                frmSelecionado.TranslateTo(BtnCymeria.X, BtnCymeria.Y, 150);
                StkMeuErp.IsVisible = false;
                StkCymeria.IsVisible = true;
            }
        }

        /// <summary>
        /// Same switch as BtnCymeria_Clicked, for the MeuErp panel.
        /// </summary>
        private void BtnMeuErp_Clicked(object sender, EventArgs e)
        {
            if (TipoTela != 2)
            {
                TipoTela = 2;
                frmSelecionado.TranslateTo(BtnMeuErp.X, BtnMeuErp.Y, 150);
                StkMeuErp.IsVisible = true;
                StkCymeria.IsVisible = false;
            }
        }

        /// <summary>
        /// Scans a QR code whose whole trimmed text is taken as the API code, then starts the same
        /// download as the download-by-code button.
        /// </summary>
        private async void BtnQrCodeMeuErp_Tapped(object sender, EventArgs e)
        {
            await Task.Run(async () =>
            {
                await Task.Delay(200);
                MobileBarcodeScanningOptions options;
                options = new MobileBarcodeScanningOptions
                {
                    AutoRotate = true,
                    UseFrontCameraIfAvailable = false,
                    TryHarder = true,
                    TryInverted = true,
                    DisableAutofocus = false,
                    PossibleFormats = new List<BarcodeFormat>() { BarcodeFormat.QR_CODE },
                    CameraResolutionSelector = DependencyService.Get<IApplication>().CameraResolutionSelectorDelegateImplementation,
                };
                ScannerPage scannerPage = new ScannerPage(options, "Escaneie o QR Code!");
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Navigation.PushPopupAsync(scannerPage);
                });
                await scannerPage.PopupClosedTask;

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Navigation.RemovePopupPageAsync(scannerPage);
                });

                if (scannerPage.Confirmado && !String.IsNullOrEmpty(scannerPage.Result))
                {
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        etrCodigoAPI.Text = scannerPage.Result.Trim();
                    });
                    // Called after the entry is set on the main thread, so the download reads the
                    // scanned code.
                    btnBaixarCodigoAPIClicked(sender, e);
                }
            });
        }

        /// <summary>
        /// Leaves the page without saving; edits not yet saved are lost.
        /// </summary>
        private async void BtnVoltar_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
