/*
 * Login screen. On opening it loads configuration row 1, creating an empty row on a fresh install,
 * and prefills the last user. On Entrar it checks both fields, rereads the configuration, and
 * calls the login endpoint through the integration type the configuration selects. Each failure
 * shows a message and leaves the page as it was. A success stores the returned user id and the
 * user name in row 1, then replaces the root with HomePage.
 */
using ElreTo.Models;
using ElreTo.Pages.Config;
using ElreTo.Pages.Home;
using ElreTo.Utils;
using ElreTo.WS;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace ElreTo.Pages.Login
{
    public partial class LoginPage : ContentPage
    {
        private ConfigSistemaModel ConfigSistema { get; set; }

        public LoginPage()
        {
            InitializeComponent();
            Logger.AberturaPagina(nameof(LoginPage));

            // Num aparelho novo a linha 1 da configuração ainda não existe; ela nasce vazia aqui.
            ConfigSistema = ConfigSistemaModel.Get(1);
            if (ConfigSistema == null)
            {
                ConfigSistema = new ConfigSistemaModel { Id = 1 };
                SQLiteHelper.InsertOrReplace(ConfigSistema);
            }
            etrUsuario.Text = ConfigSistema.UltimoUsuario;
        }

        private async void BtnConfiguracoes_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ConfigPage());
        }

        private async void BtnEntrar_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(etrUsuario.Text))
            {
                await MensagemHelper.ExibirMensagem(this, MensagemHelper.INFORMAR_USUARIO, MensagemHelper.TITULO_FALHA_LOGIN, "Ok", "", AlertLevel.Warning);
                return;
            }
            if (string.IsNullOrEmpty(etrSenha.Text))
            {
                await MensagemHelper.ExibirMensagem(this, MensagemHelper.INFORMAR_SENHA, MensagemHelper.TITULO_FALHA_LOGIN, "Ok", "", AlertLevel.Warning);
                return;
            }

            // A configuração pode ter sido alterada na página de configurações.
            ConfigSistema = ConfigSistemaModel.Get(1);
            await MensagemHelper.ExibirLoading("Entrando...");

            // Integração tipo 2 entra pela API do ERP com o código da empresa; tipo 1 pelo host configurado.
            string caminho = $"/v5/usuario/login?IdEmpresa={ConfigSistema.IdEmpresa}&Usuario={Uri.EscapeDataString(etrUsuario.Text)}&Senha={Uri.EscapeDataString(etrSenha.Text)}";
            // Type 2 sends the request to Definicao.UrlMeuErp, with the company's CodigoApi as a
            // header; with no company row that code is "", so no header is sent. Any other type
            // calls the configured host without the header.
            string retorno = ConfigSistema.TipoIntegracao == (int)Definicao.TipoIntegracao.MeuERP
                ? await new ServiceWrapper(ConfigSistema, EmpresaModel.Get()?.CodigoApi ?? "").GetMeuERp(caminho)
                : await new ServiceWrapper(ConfigSistema, "").Get(ConfigSistema.Host, caminho);

            await MensagemHelper.OcultarLoading();

            // An empty reply means the request threw before any response arrived. FALHA means an
            // error status other than 404 or 401.
            if (string.IsNullOrEmpty(retorno) || "FALHA".Equals(retorno))
            {
                await MensagemHelper.ExibirMensagem(this, MensagemHelper.FALHA_COMUNICACAO, MensagemHelper.TITULO_FALHA_LOGIN, "Ok", "", AlertLevel.Error);
                return;
            }
            // 404 and 401 come back as these markers and are treated as wrong credentials, not as
            // a communication failure.
            if ("NAO_ENCONTRADO".Equals(retorno) || "UNAUTHORIZED".Equals(retorno))
            {
                await MensagemHelper.ExibirMensagem(this, "Usuário ou senha inválidos, verifique e tente novamente.", MensagemHelper.TITULO_FALHA_LOGIN, "Ok", "", AlertLevel.Error);
                return;
            }

            // Any other reply is read as the JSON body, and its IdUsuario field is taken as an
            // int.
            ConfigSistema.IdUsuario = JObject.Parse(retorno)["IdUsuario"].Value<int>();
            ConfigSistema.UltimoUsuario = etrUsuario.Text;
            // Saving the user name here is what prefills etrUsuario the next time the page opens.
            SQLiteHelper.InsertOrReplace(ConfigSistema);
            Logger.Info(this, $"Login: {ConfigSistema.UltimoUsuario}");

            App.AlterarTela(new HomePage());
        }
    }
}
