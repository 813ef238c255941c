/*
 * Shows one merchandise item for auditing, lets the user set how many labels to count, and
 * optionally changes the item's price. The constructor fills the labels from the item and the
 * system config, and in edit mode starts the counter from the stored audit count. A caller pushes
 * the popup and awaits PopupClosedTask, then reads Adicionar and QtdEtiquetas. A price change goes
 * through a numeric keypad popup and a confirmation dialog, then a POST to one of two backends
 * chosen by config.TipoIntegracao. The local record is updated only when the backend returns its
 * success string.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ElreTo.Models;
using ElreTo.Pages.Comum;
using ElreTo.Utils;
using ElreTo.WS;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ElreTo.Pages.Auditoria
{
    public partial class AuditoriaLancamentoPopup : PopupPage
    {
        /// <summary>
        /// Completes once the popup closes, from either button or from OnDisappearing. Because
        /// TrySetResult is used, a second completion does nothing.
        /// </summary>
        public Task PopupClosedTask
        {
            get { return TaskCompletionSource.Task; }
        }
        private TaskCompletionSource<bool> TaskCompletionSource { get; set; } = new TaskCompletionSource<bool>();
        public MercadoriaModel Mercadoria { get; set; }

        /// <summary>
        /// Starts at 1; edit mode replaces it with the stored count. The button handlers compute
        /// from the label text, not from this property.
        /// </summary>
        public int QtdEtiquetas { get; set; } = 1;
        /// <summary>
        /// Becomes true only through BtnConfirmar_Clicked, so closing any other way leaves it
        /// false.
        /// </summary>
        public bool Adicionar { get; set; }
        public bool Editar { get; set; }

        public AuditoriaLancamentoPopup(MercadoriaModel merc, bool editar = false)
        {
            InitializeComponent();
            Logger.AberturaPagina("MercadoriaDetalhes");
            Editar = editar;
            Mercadoria = merc;
            lblTitulo.Text = Mercadoria.Descricao;
            lblCodBarras.Text = Mercadoria.CodigoBarras;

            ConfigSistemaModel config = ConfigSistemaModel.Get(1);

            // Only the exact string "F" hides the stock; any other value, including null, shows it
            // with three decimals.
            if ("F".Equals(config.FlagPermitirVisualizarEstoque))
            {
                lblEstoque.IsVisible = false;
            }
            else
            {
                lblEstoque.Text = "Estoque: " + Mercadoria.Estoque.ToString("N3");
            }
            lblPreco.Text = "R$" + Mercadoria.ValPreco.ToString("N2");

            MercadoriaAuditoria MercAudit = MercadoriaAuditoria.Get(Mercadoria.IdMercadoria, Mercadoria.IdMercadoriaVariacao);
            // This local shadows the property of the same name; an item with no audit record
            // counts as 0.
            int QtdEtiquetas = MercAudit != null ? MercAudit.QtdEtiquetas : 0;
            lblEtiquetas.Text = "Etiquetas adicionadas: " + QtdEtiquetas;

            // In edit mode the counter starts at the stored count, which may be 0, and the
            // property is synced to match.
            if (editar)
            {
                lblEtiquetas.IsVisible = false;
                lblQtdEtiquetas.Text = QtdEtiquetas.ToString();
                this.QtdEtiquetas = QtdEtiquetas;

                BtnAdicionar.Text = "Confirmar";
            }
            // Only the exact string "T" makes the price-edit button visible.
            if ("T".Equals(config.FlagPermitirEditarPreco))
            {
                BtnEditarPreco.IsVisible = true;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Caps the card at 450 wide after layout so it does not stretch on large screens.
            if (FrmLayout.Width > 450)
            {
                FrmLayout.WidthRequest = 450;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes the task on every way of closing, so an awaiting caller is never left
            // waiting.
            TaskCompletionSource.TrySetResult(true);
        }

        public async void BtnVoltar_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            this.TaskCompletionSource.TrySetResult(true);
        }

        public async void BtnConfirmar_Clicked(object sender, EventArgs e)
        {
            // Set before popping, so the caller sees true when the task completes.
            Adicionar = true;
            await PopupNavigation.Instance.PopAsync();
            this.TaskCompletionSource.TrySetResult(true);
        }

        void BtnDiminuir_Clicked(object sender, EventArgs e)
        {
            // Reads the displayed text; text that does not parse as an int makes the press do
            // nothing.
            if (int.TryParse(lblQtdEtiquetas.Text, out int qtd))
            {
                if (Editar)
                {
                    // Edit mode may go down to 0; for example, 1 goes to 0 and the button reads
                    // "Remover". Add mode stops at 1: 2 goes to 1, but 1 stays 1.
                    if (qtd - 1 < 0) return;

                    if (qtd - 1 <= 0)
                    {
                        BtnAdicionar.Text = "Remover";
                    }
                }
                else
                {
                    if (qtd - 1 <= 0) return;
                }
                this.QtdEtiquetas = qtd - 1;
                lblQtdEtiquetas.Text = this.QtdEtiquetas.ToString();
            }
        }

        void BtnAdicionar_Clicked(object sender, EventArgs e)
        {
            // No upper bound is applied; each press adds one to the parsed label value.
            if (int.TryParse(lblQtdEtiquetas.Text, out int qtd))
            {
                this.QtdEtiquetas = qtd + 1;
                lblQtdEtiquetas.Text = this.QtdEtiquetas.ToString();

                if (Editar)
                {
                    // Going back up from 0 restores "Confirmar" after a "Remover".
                    BtnAdicionar.Text = "Confirmar";
                }
            }
        }

        async void LblQtdEtiquetas_Tapped(object sender, EventArgs e)
        {
            TecladoPopup teclado = new TecladoPopup(true);

            await this.Navigation.PushPopupAsync(teclado);
            // Waits for the keypad to close; its value is used only if Finished is set.
            await teclado.PopupClosedTask;

            if (teclado.Finished)
            {
                this.lblQtdEtiquetas.Text = teclado.Valor.ToString();
                // Convert.ToInt32 on a decimal rounds to the nearest integer, with ties going to
                // the even one, while the label shows the raw value.
                this.QtdEtiquetas = Convert.ToInt32(teclado.Valor);
            }
        }

        /// <summary>
        /// Runs as async void from both tap handlers, so callers cannot await it. Nothing is sent
        /// unless the value is non-negative, differs from the current price and the user confirms.
        /// </summary>
        public async void AlterarPreco()
        {
            TecladoPopup teclado = new TecladoPopup(false);

            await this.Navigation.PushPopupAsync(teclado);
            await teclado.PopupClosedTask;

            if (teclado.Finished)
            {
                if (teclado.Valor >= 0M)
                {
                    // Compares two-decimal formatted strings, so 10.001 against a price of 10.00
                    // counts as unchanged and no request is made.
                    if (!teclado.Valor.ToString("N2").Equals(Mercadoria.ValPreco.ToString("N2")))
                    {
                        if (await MensagemHelper.ExibirMensagem(this, $"{Mercadoria.Descricao}\n\nPreço atual R${Mercadoria.ValPreco.ToString("N2")}\nNovo preço R${teclado.Valor.ToString("N2")}\n", "Deseja alterar o preço da mercadoria?", "Alterar", "Voltar", AlertLevel.Question))
                        {
                            await MensagemHelper.ExibirLoading("Alterando preço...");
                            ConfigSistemaModel config = ConfigSistemaModel.Get(1);

                            // The Cymeria integration passes the price in the query string and
                            // treats only the exact reply "SUCESSO" as success.
                            if (config.TipoIntegracao == (int)Definicao.TipoIntegracao.Cymeria)
                            {
                                string p = $"/v5/mercadoria/preco?IdEmpresa={config.IdEmpresa}&IdUsuario={config.IdUsuario}&IdMercadoria=" +
                                    $"{Mercadoria.IdMercadoria}&IdMercadoriaVariacao={Mercadoria.IdMercadoriaVariacao}&Preco={teclado.Valor}";
                                string result = await new ServiceWrapper(config, "").Post(config.Host, p);

                                if ("SUCESSO".Equals(result))
                                {
                                    this.Mercadoria.ValPreco = teclado.Valor;
                                    // The local copy is saved only after the backend accepts, so a
                                    // failed call leaves the stored price untouched.
                                    SQLiteHelper.InsertOrReplace(Mercadoria);
                                    lblPreco.Text = "R$" + teclado.Valor.ToString("N2");

                                    // The loading indicator is hidden before each result message
                                    // on every branch.
                                    await MensagemHelper.OcultarLoading();
                                    await MensagemHelper.ExibirMensagem(this, "A alteração de preço foi aplicada com sucesso à retaguarda.", "Preço alterado com sucesso!", "Ok", "", AlertLevel.Ok);

                                }
                                else
                                {
                                    await MensagemHelper.OcultarLoading();
                                    await MensagemHelper.ExibirMensagem(this, "Não foi possível alterar o preço da mercadoria, tente novamente mais tarde.", "Falha ao alterar preço!", "Ok", "", AlertLevel.Error);
                                }
                            }
                            else
                            {
                                // The other integration posts a JSON body with the variation id
                                // and the price, using the company's CodigoApi.
                                var preco = new { IdMercadoriaVariacao = Mercadoria.IdMercadoriaVariacao, Preco = teclado.Valor };

                                EmpresaModel emp = EmpresaModel.Get();
                                string result = await new ServiceWrapper(config, emp.CodigoApi).PostMeuErp("/mercadoria/preco/salvar/v1", JObject.FromObject(preco).ToString());

                                // A null, empty or "FALHA" reply is a failure, and so is any reply
                                // other than "OK".
                                if (string.IsNullOrEmpty(result) || ("FALHA".Equals(result)))
                                {
                                    await MensagemHelper.OcultarLoading();
                                    await MensagemHelper.ExibirMensagem(this, "Não foi possível alterar o preço da mercadoria, tente novamente mais tarde.", "Falha ao alterar preço!", "Ok", "", AlertLevel.Error);
                                }
                                else
                                {
                                    if ("OK".Equals(result))
                                    {
                                        this.Mercadoria.ValPreco = teclado.Valor;
                                        SQLiteHelper.InsertOrReplace(Mercadoria);
                                        lblPreco.Text = "R$" + teclado.Valor.ToString("N2");

                                        await MensagemHelper.OcultarLoading();
                                        await MensagemHelper.ExibirMensagem(this, "A alteração de preço foi aplicada com sucesso à retaguarda.", "Preço alterado com sucesso!", "Ok", "", AlertLevel.Ok);

                                    }
                                    else
                                    {
                                        await MensagemHelper.OcultarLoading();
                                        await MensagemHelper.ExibirMensagem(this, "Não foi possível alterar o preço da mercadoria, tente novamente mais tarde.", "Falha ao alterar preço!", "Ok", "", AlertLevel.Error);
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        void Preco_Tapped(object sender, EventArgs e)
        {
            // The tap on the price and the edit button both start the same price-change flow
            // without awaiting it.
            AlterarPreco();
        }

        void EditarPreco_Clicked(object sender, EventArgs e)
        {
            AlterarPreco();
        }
    }
}
