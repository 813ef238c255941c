/*
 * Holds the user-facing message texts and shows popups through Rg.Plugins.Popup, running each push
 * on the main thread. ExibirMensagem and ExibirEntry push a page and wait on its PopupClosedTask,
 * so the caller resumes only after the popup closes and can then read the user's answer from the
 * page. ExibirLoading and OcultarLoading manage the loading popup by searching PopupStack for
 * LoadingPage instances, reusing an open one instead of pushing another. LOADING builds an
 * animation JSON whose stroke color comes from a Color.
 */
using ElreTo.Pages.Comum;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElreTo.Utils
{
    //Essa classe básica MensagemHelper diz respeito a exibição de mensagens. Aqui é invocado a popup page + o não travamento das páginas ao mostrar mensagens
    internal class MensagemHelper
    {
        #region Mensagens
        /// <summary>
        /// Titles named with a TITULO_ prefix mostly pair with the message whose name is the rest,
        /// e.g. TITULO_SENHA_INCORRETA with SENHA_INCORRETA.
        /// </summary>
        internal static string VERIFIQUE_LOG = "Verifique o log para mais informações.";
        internal static string VERIFICAR_PERMISSAO = "Verifique se o aplicativo possue as permissões necessárias.";

        internal static string TITULO_SENHA_INCORRETA = "Senha incorreta!";
        internal static string SENHA_INCORRETA = "A senha digitada não é válida, entre em contato com o suporte para obter a senha do dia.";

        internal static string FALHA_COMPARTILHAR_LOG = "Falha ao compartilhar Log!";

        internal static string FALHA_COMPARTILHAR_BD = "Falha ao compartilhar Banco de Dados!";

        internal static string FALHA_IMPORTAR_BD = "Falha ao importar Banco de Dados!";
        internal static string FALHA_IMPORTAR_BD_CONFIGURADO = "Não é possível importar com dispositivo já configurado, apague os dados do aplicativo e tente novamente.";

        internal static string TITULO_VALOR_INVALIDO_QTD = "Valor inválido para a quantidade!";

        internal static string TITULO_FALHA_ENVIAR_ETIQUETA = "Falha ao enviar etiquetas!";
        internal static string FALHA_ENVIAR_ETIQUETA = "Não foi possível enviar as etiquetas, tente novamente mais tarde.";

        internal static string SUCESSO_ENVIAR_ETIQUETA = "Etiquetas enviadas com sucesso!";

        internal static string TITULO_REMOVER_AUDITORIA = "Deseja remover o item?";
        internal static string REMOVER_AUDITORIA = "O item selecionado será removido da auditoria atual.";

        internal static string TITULO_BUSCAR_LICENCA = "Deseja buscar uma nova licença?";
        internal static string NENHUMA_LICENCA = "Não foi possível encontrar nenhuma licença para este CNPJ/CPF e serial!";
        internal static string NENHUMA_LICENCA_CNPJ = "CNPJ/CPF da empresa não está presente na chave de licença!";
        internal static string NENHUMA_LICENCA_SERIAL = "Serial não está presente na chave de licença!";
        internal static string LICENCA_FORA_VIGENCIA = "A licença encontra-se fora de vigência!";
        internal static string LICENCA_BLOQUEADA = "A licença encontra-se bloqueada!";
        internal static string LICENCA_EXPIRADA = "A licença encontra-se expirada!";
        internal static string LICENCA_INATIVA = "A licença encontra-se inativa!";
        internal static string LICENCA_AGUARDANDO_LIBERACAO = "Nenhuma licença foi encontrada, mas há uma solicitação pendente de liberação.";

        internal static string TITULO_FALHA_CONECTAR = "Não foi possível conectar!";
        /// <summary>
        /// The \r\n sequences put each numbered cause on its own line in the displayed text.
        /// </summary>
        internal static string FALHA_POSSIVEIS_CAUSAS = "Possíveis Causas:\r\n1 - CydelioWS não está executando.\r\n2 - Firewall ativo.\r\n3 - Problema de conexão de rede.";

        internal static string FALHA_COMUNICACAO = "Falha de comunicação com o servidor!";

        internal static string TITULO_FALHA_CONFIGURACAO = "Falha ao realizar configuração!";
        internal static string TAMANHOS_INVALIDOS = "Informe apenas números nos tamanhos de linha e avanços e tente novamente.";

        internal static string TITULO_FALHA_LOGIN = "Falha ao realizar login!";
        internal static string INFORMAR_SENHA = "Informe a senha e tente novamente.";
        internal static string INFORMAR_USUARIO = "Informe o usuário e tente novamente.";

        internal static string SALVO_COM_SUCESSO = "Salvo com sucesso!";

        internal static string TITULO_DATA_INVALIDA = "Data inválida!";
        internal static string DATA_INICIAL_MAIOR_QUE_FINAL = "Data inicial não pode ser maior que final, altere as datas informadas e tente novamente.";

        internal static string TITULO_FALHA_AUTENTICACAO = "Falha na autenticação!";
        internal static string FALHA_AUTENTICACAO = "Verifique se o código da API é válido e tente novamente.";

        internal static string TITULO_CNPJ_NAO_CADASTRADO = "CNPJ/CPF não cadastrado!";
        internal static string CNPJ_NAO_CADASTRADO = "Nenhuma empresa foi encontrada com o CNPJ/CPF e o e-mail informados.";

        internal static string TITULO_SEM_INTERNET_AO_VALIDAR = "Não foi possível validar!";
        internal static string SEM_INTERNET_AO_VALIDAR = "Não foi possível validar os dados da empresa, verifique a conexão com a internet e tente novamente.";

        internal static string TITULO_FALHA_RECUPERAR_CODIGO_API = "Falha ao recuperar código da API!";
        internal static string FALHA_RECUPERAR_CODIGO_API = "Não foi possível recuperar o código da API, tente novamente mais tarde.";
        #endregion

        #region Exibição
        /// <summary>
        /// Builds the alert page and pushes it on the main thread, because a popup may only be
        /// shown from the UI thread even when this is awaited elsewhere.
        /// </summary>
        public static async Task<bool> ExibirMensagem(ContentPage page, string mensagem, string titulo = "ElreTo - Mobile", string btnSimTxt = "Ok", string btnNaoTxt = "", AlertLevel tipoAlerta = AlertLevel.None)
        {
            var displayAlertPage = new DisplayAlertPage(mensagem, titulo, btnSimTxt, btnNaoTxt, tipoAlerta);
            await Device.InvokeOnMainThreadAsync(async () => {
                await page.Navigation.PushPopupAsync(displayAlertPage); //Chamado da popup page, faz com que quando aparece na tela as outras páginas não sejam bloqueadas. Ex: mensagem aparecer e aguardar interação.
            });
            // Without this wait, Confirmado would be read before the user has answered.
            await displayAlertPage.PopupClosedTask;

            return displayAlertPage.Confirmado;
        }
        //A partir de um formulário informado no page + o tipo de teclado para ser aberto
        public static async Task<EntryPage> ExibirEntry(ContentPage page, Keyboard tipoteclado, string titulo = "ElreTo - Mobile", string text = "", bool isPassword = false)
        {
            // The page itself is returned rather than a value, so the caller reads what was typed
            // from its properties once PopupClosedTask completes.
            var displayEntryPage = new EntryPage(tipoteclado, titulo, text, isPassword);
            await Device.InvokeOnMainThreadAsync(async () => {
                await page.Navigation.PushPopupAsync(displayEntryPage);
            });
            await displayEntryPage.PopupClosedTask;

            return displayEntryPage;
        }
        public static async Task<LoadingPage> ExibirLoading(string texto)
        {
            // Matches by exact type, so a subclass of LoadingPage on the stack is not found here.
            var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Where(c => c.GetType() == typeof(LoadingPage));
            if (popups != null && popups.Any()) //Verificar se possue loading
            {
                // Reuses the first open loader and only changes its text, so repeated calls do not
                // stack several loaders and return the same instance.
                var loading = popups.First() as LoadingPage;
                loading.SetMensagem(texto);
                return loading;
            }
            else
            {
                // A new loader is pushed on the main thread only when none is open, and the method
                // returns after the push completes.
                var loading = new LoadingPage(texto);
                await Device.InvokeOnMainThreadAsync(async () => {
                    await PopupNavigation.Instance.PushAsync(loading);
                });
                return loading;
            }
        }
        public static async Task<bool> OcultarLoading()
        {
            try
            {
                // ToList copies the matches first, because each removal changes PopupStack, which
                // would otherwise still be under enumeration.
                var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Where(c => c.GetType() == typeof(LoadingPage)).ToList();
                // Removes every open loader, one awaited removal at a time; with none open, it
                // simply returns true.
                foreach (var loading in popups)
                {
                    await Device.InvokeOnMainThreadAsync(async () => {
                        await PopupNavigation.Instance.RemovePageAsync(loading);
                    });
                }

                return true;
            }
            catch
            {
                // Any exception from a removal yields false, and loaders removed before it stay
                // removed.
                return false;
            }
        }
        #endregion

        #region Personalizar LOADING
        internal static string LOADING(Color color)
        {
            // Color channels are doubles from 0 to 1, and ToString follows the current culture.
            // With a decimal comma, 0.5 prints as "0,5", which Replace turns back into "0.5" so
            // the JSON stays valid.
            var r = color.R.ToString().Replace(",", ".");
            var g = color.G.ToString().Replace(",", ".");
            var b = color.B.ToString().Replace(",", ".");

            // The three channels fill the stroke color array as [r,g,b,1], with alpha fixed at 1;
            // the rest of the animation (600x600 canvas, stroke width 16) is constant.
            return "{\"assets\":[],\"layers\":[{\"ddd\":0,\"ind\":0,\"ty\":4,\"nm\":\"ShapeLayer1\",\"ks\":{\"o\":{\"k\":100},\"r\":{\"k\":0},\"p\":{\"k\":[300,300,0]},\"a\":{\"k\":[0,0,0]},\"s\":{\"k\":[244,244,100]}},\"ao\":0,\"shapes\":[{\"d\":1,\"ty\":\"el\",\"s\":{\"k\":[100,100]},\"p\":{\"k\":[0,0]},\"nm\":\"EllipsePath1\",\"mn\":\"ADBEVectorShape-Ellipse\"},{\"ty\":\"tm\",\"s\":{\"k\":[{\"i\":{\"x\":[0.439],\"y\":[1.016]},\"o\":{\"x\":[0.561],\"y\":[0.015]},\"n\":[\"0p439_1p016_0p561_0p015\"],\"t\":5,\"s\":[100],\"e\":[0]},{\"t\":33.0000013441176}],\"ix\":1},\"e\":{\"k\":[{\"i\":{\"x\":[0.439],\"y\":[1.017]},\"o\":{\"x\":[0.561],\"y\":[0.016]},\"n\":[\"0p439_1p017_0p561_0p016\"],\"t\":0,\"s\":[100],\"e\":[0]},{\"t\":30.0000012219251}],\"ix\":2},\"o\":{\"k\":0,\"ix\":3},\"m\":1,\"ix\":2,\"nm\":\"TrimPaths1\",\"mn\":\"ADBEVectorFilter-Trim\"},{\"ty\":\"st\",\"fillEnabled\":true,\"c\":{\"k\":["+r+"," + g + "," + b + ",1]},\"o\":{\"k\":100},\"w\":{\"k\":16},\"lc\":2,\"lj\":1,\"ml\":4,\"nm\":\"Stroke1\",\"mn\":\"ADBEVectorGraphic-Stroke\"}],\"ip\":0,\"op\":900.000036657751,\"st\":0,\"bm\":0,\"sr\":1}],\"v\":\"4.5.3\",\"ddd\":0,\"ip\":1.00000004073083,\"op\":33.0000013441175,\"fr\":29.9700012207031,\"w\":600,\"h\":600}";
        }
        #endregion
    }
}
