/*
 * Records a counted quantity of one item in an inventory count, edits or soft-deletes an existing
 * count line, and can change the item's price through a web service. The constructor fills the
 * labels from the item and from configuration record 1. The minus and plus buttons and a numeric
 * keypad popup change the quantity text, and confirm parses it and writes a MercadoriaInventario
 * row to SQLite. Callers await PopupClosedTask and then read Finished to learn whether a save
 * happened. A price change is posted to one of two endpoints, chosen by the integration type, and
 * the local item is updated only on a success reply.
 */
using System;
using System.Threading.Tasks;
using ElreTo.Models;
using ElreTo.Pages.Comum;
using ElreTo.Utils;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Inventario
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventarioLancamentoPopup : Rg.Plugins.Popup.Pages.PopupPage
    {

        /// <summary>
        /// Completed by OnDisappearing, BtnVoltar_Clicked or BtnConfirmar_Clicked, all through
        /// TrySetResult, so the first completion wins and the later calls do nothing.
        /// </summary>
        public Task PopupClosedTask => TaskCompletionSource.Task;
        public int IdInventario { get; set; }
        public int IdContagem { get; set; }
        private MercadoriaModel Mercadoria { get; set; }
        /// <summary>
        /// When true, the quantity may go down to zero, which turns confirm into a deletion, and
        /// confirm replaces the stored quantity; when false, confirm adds to it.
        /// </summary>
        public bool Editar { get; set; } = false;
        /// <summary>
        /// Set only by BtnConfirmar_Clicked after a save; a failed parse or a close through the
        /// back button leaves it false.
        /// </summary>
        public bool Finished { get; set; } = false;

        TaskCompletionSource<bool> TaskCompletionSource { get; set; } = new TaskCompletionSource<bool>();

        public InventarioLancamentoPopup(int idInventario, int idContagem, MercadoriaModel merc, decimal qtd = 1, bool editar = false)
        {
            InitializeComponent();
            Logger.AberturaPagina("LancamentoPopup");

            IdInventario = idInventario;
            IdContagem = idContagem;

            etrQuantidade.Text = "1";

            Editar = editar;

            Mercadoria = merc;

            etrMercadoria.Text = Mercadoria.Descricao;

            // Configuration record 1 supplies the display flags and IdEmpresa used for the count
            // lookup.
            var c = ConfigSistemaModel.Get(1);

            // Stock is hidden only when the flag is exactly "F", and the price button is shown
            // only when its flag is exactly "T"; any other value keeps the XAML default for that
            // control.
            if ("F".Equals(c.FlagPermitirVisualizarEstoque))
                lblEstoque.IsVisible = false;
            else
                lblEstoque.Text = "Estoque: " + Mercadoria.Estoque.ToString("N3");

            lblPreco.Text = "R$" + Mercadoria.ValPreco.ToString("N2");

            if ("T".Equals(c.FlagPermitirEditarPreco))
                BtnEditarPreco.IsVisible = true;

            lblCodBarras.IsVisible = !string.IsNullOrEmpty(Mercadoria.CodigoBarras);
            lblCodBarras.Text = !string.IsNullOrEmpty(Mercadoria.CodigoBarras) ? Mercadoria.CodigoBarras : string.Empty;

            etrQuantidade.Text = qtd.ToString();

            // Shows the quantity already recorded for this item variant in this inventory and
            // count, passed through FormatNumber.
            lblQtdContada.Text = "Quantidade contada: " + FormatNumber(MercadoriaInventario.GetCountMercadoria(c.IdEmpresa, IdInventario, IdContagem, Mercadoria.IdMercadoria, Mercadoria.IdMercadoriaVariacao)).ToString();
        }

        /// <summary>
        /// Rounds to two decimals only when the value is at least 0.001 away from its rounded form,
        /// e.g. 3.4567 differs by 0.0033 and becomes 3.46, while 3.4504 differs by 0.0004 and is
        /// returned unchanged.
        /// </summary>
        private static decimal FormatNumber(decimal number)
        {
            if (Math.Abs(number - Math.Round(number, 2)) >= 0.001m)
                return Math.Round(number, 2);
            return number;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Reads the width after layout and caps the frame at 450, so on narrow screens the
            // frame keeps its laid-out width.
            if (FrmLayout.Width > 450)
                FrmLayout.WidthRequest = 450;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes the task on any way of closing, so a caller awaiting PopupClosedTask does
            // not wait forever.
            TaskCompletionSource.TrySetResult(true);
        }

        /// <summary>
        /// A text that fails to convert shows an error and resets the field to 1. Values above 1
        /// always drop by one (3 becomes 2). A value of 1 or less drops only while editing and
        /// above 0, so 1 becomes 0 and the button reads "Excluir"; when not editing, 1 stays 1.
        /// </summary>
        public async void OnClickedMenos(object sender, EventArgs e)
        {
            decimal val = 1;

            try
            {
                val = Convert.ToDecimal(etrQuantidade.Text);
            }
            catch
            {
                await MensagemHelper.ExibirMensagem(this,
                    "O valor digitado não é válido para o campo quantidade, verifique as pontuações e tente novamente.",
                    MensagemHelper.TITULO_VALOR_INVALIDO_QTD, "Ok", "", AlertLevel.Error);
                etrQuantidade.Text = "1";
                return;
            }

            if (val > 1)
                val--;
            else if (val > 0 && Editar)
                val--;

            etrQuantidade.Text = val.ToString();

            BtnConfirmar.Text = val > 0 ? "Confirmar" : "Excluir";
        }

        public async void OnClickedMais(object sender, EventArgs e)
        {
            decimal val = 1;

            try
            {
                val = Convert.ToDecimal(etrQuantidade.Text);
            }
            catch
            {
                await MensagemHelper.ExibirMensagem(this,
                    "O valor digitado não é válido para o campo quantidade, verifique as pontuações e tente novamente.",
                    MensagemHelper.TITULO_VALOR_INVALIDO_QTD, "Ok", "", AlertLevel.Error);
                etrQuantidade.Text = "1";
                return;
            }

            // There is no upper limit, and going from 0 to 1 brings the button back to
            // "Confirmar".
            val++;
            etrQuantidade.Text = val.ToString();
            BtnConfirmar.Text = val > 0 ? "Confirmar" : "Excluir";
        }

        public async void BtnVoltar_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
            TaskCompletionSource.TrySetResult(true);
        }

        public async void BtnConfirmar_Clicked(object sender, EventArgs e)
        {
            // An unparsable quantity shows an error, resets the field to 1 and returns before the
            // pop, so the popup stays open and Finished stays false.
            var cfg = ConfigSistemaModel.Get(1);

            if (decimal.TryParse(etrQuantidade.Text, out var qtd))
            {
                if (Editar)
                {
                    // The row is looked up by company, inventory, count, item and variant, the
                    // same key the constructor used for the counted total.
                    var inv = MercadoriaInventario.GetMercadoria(cfg.IdEmpresa, IdInventario, IdContagem, Mercadoria.IdMercadoria, Mercadoria.IdMercadoriaVariacao);

                    if (qtd <= 0)
                    {
                        // Deletion is soft: the row is kept with FlagExcluido set, and FlagEnviado
                        // is cleared, as on every save in this method.
                        inv.FlagExcluido = true;
                        inv.FlagEnviado = false;
                        SQLiteHelper.InsertOrReplace(inv);
                        Logger.Info(this, "Removido mercadoria: " + inv.IdMercadoriaVariacao + " - " + inv.Descricao);
                    }
                    else
                    {
                        // Editing replaces the quantity, unlike the add branch, which accumulates
                        // it.
                        inv.Qtd = qtd;
                        inv.FlagEnviado = false;
                        SQLiteHelper.InsertOrReplace(inv);
                        Logger.Info(this, "Editado quantidade da mercadoria: " + inv.IdMercadoriaVariacao + " - " + inv.Descricao + " para -> " + qtd);
                    }
                }
                else
                {
                    // In add mode a repeated count of the same item adds to the existing row, e.g.
                    // a stored 4 plus a typed 2 gives 6, and its DataHora is refreshed.
                    var mercadoriaInventario = MercadoriaInventario.GetMercadoria(cfg.IdEmpresa, IdInventario, IdContagem, Mercadoria.IdMercadoria, Mercadoria.IdMercadoriaVariacao);

                    if (mercadoriaInventario == null)
                    {
                        // A new row takes its IdSequencia from the next sequence for this
                        // inventory and count, and a null barcode is stored as an empty string.
                        mercadoriaInventario = new MercadoriaInventario()
                        {
                            IdEmpresa = Mercadoria.IdEmpresa,
                            IdInventario = IdInventario,
                            IdMercadoria = Mercadoria.IdMercadoria,
                            IdMercadoriaVariacao = Mercadoria.IdMercadoriaVariacao,
                            IdSequencia = MercadoriaInventario.GetNextIdSequencia(cfg.IdEmpresa, IdInventario, IdContagem),
                            Descricao = Mercadoria.Descricao,
                            CodigoBarras = Mercadoria.CodigoBarras ?? string.Empty,
                            IdContagem = IdContagem,
                            IdUsuario = cfg.IdUsuario,
                            FlagEnviado = false,
                            DataHora = DateTime.Now
                        };

                        // The quantity starts from the model's default Qtd and the typed amount is
                        // added to it.
                        mercadoriaInventario.Qtd += qtd;

                        SQLiteHelper.Insert(mercadoriaInventario);
                    }
                    else
                    {
                        mercadoriaInventario.DataHora = DateTime.Now;
                        mercadoriaInventario.FlagEnviado = false;
                        mercadoriaInventario.Qtd += qtd;

                        SQLiteHelper.InsertOrReplace(mercadoriaInventario);
                    }
                }
            }
            else
            {
                await MensagemHelper.ExibirMensagem(this,
                    "O valor digitado não é válido para o campo quantidade, verifique as pontuações e tente novamente.",
                    MensagemHelper.TITULO_VALOR_INVALIDO_QTD, "Ok", "", AlertLevel.Error);

                etrQuantidade.Text = "1";
                return;
            }

            // Set before the pop: its OnDisappearing completes PopupClosedTask, and the caller reads Finished at once.
            Finished = true;
            await PopupNavigation.Instance.PopAsync(true);

            TaskCompletionSource.TrySetResult(true);
        }

        /// <summary>
        /// Opens the keypad and waits until it closes. A value is taken only when the keypad
        /// reports Finished: positive values always, zero only while editing. Anything else leaves
        /// the quantity text unchanged.
        /// </summary>
        private async void Qtd_Tapped(object sender, EventArgs e)
        {
            TecladoPopup teclado = new TecladoPopup(false);

            await Navigation.PushPopupAsync(teclado);
            await teclado.PopupClosedTask;

            if (teclado.Finished)
            {
                if (teclado.Valor > 0 || (teclado.Valor >= 0 && Editar))
                {
                    etrQuantidade.Text = teclado.Valor.ToString();
                    BtnConfirmar.Text = teclado.Valor > 0 ? "Confirmar" : "Excluir";
                }
            }
        }

        /// <summary>
        /// Goes on only when the keypad finished, the value is not negative and it differs from the
        /// current price once both are formatted with N2, so 10.001 against 10.00 counts as no
        /// change. The user must then confirm before any request is sent.
        /// </summary>
        public async void AlterarPreco()
        {
            TecladoPopup teclado = new TecladoPopup(false);

            await Navigation.PushPopupAsync(teclado);
            await teclado.PopupClosedTask;

            if (teclado.Finished && teclado.Valor >= 0 && teclado.Valor.ToString("N2") != Mercadoria.ValPreco.ToString("N2"))
            {
                if (await MensagemHelper.ExibirMensagem(this, Mercadoria.Descricao + "\n\nPreço atual R$" + Mercadoria.ValPreco.ToString("N2") + "\nNovo preço R$" + teclado.Valor.ToString("N2") + "\n",
                        "Deseja alterar o preço da mercadoria?", "Alterar", "Voltar", AlertLevel.Question))
                {
                    await MensagemHelper.ExibirLoading("Alterando preço...");

                    var cfg = ConfigSistemaModel.Get(1);

                    // For the Cymeria integration the price goes in a query string, and success is
                    // only the exact reply "SUCESSO". Other integrations send JSON with the
                    // variant id and valLiquido, and success is only "OK"; an empty reply, "FALHA"
                    // or any other text counts as failure.
                    if (cfg.TipoIntegracao == (int)Definicao.TipoIntegracao.Cymeria)
                    {
                        var respPreco = await new WS.ServiceWrapper(cfg, "").Post(cfg.Host, string.Format("/v5/mercadoria/preco?IdEmpresa={0}&IdUsuario={1}&IdMercadoria={2}&IdMercadoriaVariacao={3}&Preco={4}", cfg.IdEmpresa, cfg.IdUsuario, Mercadoria.IdMercadoria, Mercadoria.IdMercadoriaVariacao, teclado.Valor));

                        if ("SUCESSO".Equals(respPreco))
                        {
                            // On success the price is written to the item, saved and shown. Each
                            // branch hides the loading indicator before its message, so a failed
                            // request leaves the stored price unchanged and no loader on screen.
                            Mercadoria.ValPreco = teclado.Valor;
                            SQLiteHelper.InsertOrReplace(Mercadoria);
                            lblPreco.Text = "R$" + Mercadoria.ValPreco.ToString("N2");

                            await MensagemHelper.OcultarLoading();
                            await MensagemHelper.ExibirMensagem(this, "O preço da mercadoria foi alterado com sucesso.", "Preço alterado!", "Ok", "", AlertLevel.Ok);
                        }
                        else
                        {
                            await MensagemHelper.OcultarLoading();
                            await MensagemHelper.ExibirMensagem(this, "Não foi possível alterar o preço da mercadoria, tente novamente mais tarde.", "Falha ao alterar preço!", "Ok", "", AlertLevel.Error);
                        }
                    }
                    else
                    {
                        var empr = EmpresaModel.Get();

                        var retorno = await new WS.ServiceWrapper(cfg, empr.CodigoApi).PostMeuErp("/mercadoria/preco/salvar/v1", Newtonsoft.Json.Linq.JObject.FromObject(new { idMercadoriaVariacao = Mercadoria.IdMercadoriaVariacao, valLiquido = teclado.Valor }).ToString());

                        if (string.IsNullOrEmpty(retorno) || "FALHA".Equals(retorno))
                        {
                            await MensagemHelper.OcultarLoading();
                            await MensagemHelper.ExibirMensagem(this, "Não foi possível alterar o preço da mercadoria, tente novamente mais tarde.", "Falha ao alterar preço!", "Ok", "", AlertLevel.Error);
                        }
                        else if ("OK".Equals(retorno))
                        {
                            Mercadoria.ValPreco = teclado.Valor;
                            SQLiteHelper.InsertOrReplace(Mercadoria);
                            lblPreco.Text = "R$" + Mercadoria.ValPreco.ToString("N2");

                            await MensagemHelper.OcultarLoading();
                            await MensagemHelper.ExibirMensagem(this, "O preço da mercadoria foi alterado com sucesso.", "Preço alterado!", "Ok", "", AlertLevel.Ok);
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

        /// <summary>
        /// Tapping the price label and the edit button both start the same AlterarPreco flow.
        /// </summary>
        void Preco_Tapped(object sender, EventArgs e)
        {
            AlterarPreco();
        }

        private void EditarPreco_Clicked(object sender, EventArgs e)
        {
            AlterarPreco();
        }
    }
}
