using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ElreTo.Models;
using ElreTo.Pages.Auditoria;
using ElreTo.Pages.Comum;
using ElreTo.Pages.Config;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace ElreTo.Tests
{
    public class AuditoriaTests
    {
        /// <summary>
        /// On the home page (HomeTests.NaHome, integration `tipo`), printer "Etiq" bonded, with the given printer
        /// settings and audited goods (variation, labels) stored before the start; then on the audit tab.
        /// </summary>
        static Aparelho NaAuditoria(int tipo = 1, ConfigImpressoraModel impressora = null, params (int variacao, int qtd)[] auditadas)
        {
            // The callback gets the device, an open connection and the system config. Whatever it
            // writes is what the app reads on start, so tipo decides how the send builds its
            // payload: the assertion in Enviar_PostaAFilaELimpa expects prices only for type 2.
            var aparelho = HomeTests.NaHome((a, db, config) =>
            {
                config.TipoIntegracao = tipo;
                db.InsertOrReplace(new EmpresaModel { IdOrganizacao = 10, IdEmpresa = 1, CodigoApi = "BP-7F3A-2C91" });
                // sqlite-net's CreateTable creates a missing table and leaves an existing one in
                // place, so the inserts that follow always have a table to write into.
                db.CreateTable<ConfigImpressoraModel>();
                // A null argument leaves the table empty, so the app finds no printer setting and
                // the cards show no print button.
                if (impressora != null) db.Insert(impressora);
                db.CreateTable<MercadoriaAuditoria>();
                // Each row's time is one minute after the one before it, and the list is newest
                // first. For (11, 2), (31, 4) the list therefore reads 31 and then 11.
                var i = 0;
                foreach (var (variacao, qtd) in auditadas)
                {
                    // First throws when the variation is not in the server's catalogue. The
                    // description is copied from that catalogue, so the printed text matches the
                    // server's data.
                    var m = a.Servidor.Dados.Mercadorias.First(c => c.IdMercadoriaVariacao == variacao);
                    db.Insert(new MercadoriaAuditoria { IdEmpresa = 1, IdMercadoria = m.IdMercadoria, IdMercadoriaVariacao = variacao, Descricao = m.Descricao, QtdEtiquetas = qtd, DataHora = new DateTime(2024, 5, 1).AddMinutes(i++) });
                }
            });
            // Only bonded names can be connected to, and this one matches
            // ConfigImpressoraModel.Nome in the print tests.
            Hospedeiro.Impressoras.Add("Etiq");
            Hospedeiro.Tocar("FrmAuditoria");
            return aparelho;
        }

        /// <summary>
        /// With 16 expanded columns the description is cut into 16-character pieces, for example
        /// "Azeite extra vir" and then "gem portugues 50".
        /// </summary>
        static readonly ConfigImpressoraModel Imprimindo = new ConfigImpressoraModel { FlagImprimir = "T", Nome = "Etiq", LinhasNormal = 32, LinhasExpandido = 16, LinhasAvancoCabecalho = 2, LinhasAvancoRodape = 3 };

        /// <summary>
        /// The cast throws if the element found by that name is of another type.
        /// </summary>
        static T Ver<T>(string nome) where T : Element => (T)Hospedeiro.Achar(nome);
        /// <summary>
        /// Each row becomes "variation:labels" in display order. A null ItemsSource gives an empty
        /// array, so Assert.Empty also holds before any load.
        /// </summary>
        static string[] Lista() => Ver<CollectionView>("ClvAuditoria").ItemsSource?.Cast<MercadoriaAuditoria>().Select(m => $"{m.IdMercadoriaVariacao}:{m.QtdEtiquetas}").ToArray() ?? new string[0];
        /// <summary>
        /// Latin1 maps every byte to exactly one char, so control bytes compare unchanged against
        /// the expected strings.
        /// </summary>
        static string Impresso(Aparelho a) => Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(a.Pasta, "impressoras", "Etiq.bin")));

        // The popup's count, then "Adicionar"/"Confirmar"/"Remover".
        static void Lancar(string confirmar, params string[] toques)
        {
            // Descrever is the failure message, so a wrong popup shows the whole screen.
            Assert.True(Hospedeiro.Popups.LastOrDefault() is AuditoriaLancamentoPopup, Hospedeiro.Descrever());
            foreach (var t in toques) Hospedeiro.Tocar(t);
            Hospedeiro.Tocar(confirmar);
        }

        [Fact]
        public void Auditar_PorListaLeituraECamera_SomaEtiquetasMaisRecentePrimeiro()
        {
            using var aparelho = NaAuditoria();
            // An empty queue shows the empty panel and leaves sending disabled.
            Assert.True(Ver<StackLayout>("StkEmptyAuditoria").IsVisible);
            Assert.False(Ver<Button>("BtnEnviar").IsEnabled);

            // Search list: "caf" finds the coffee; + + gives 3.
            Hospedeiro.Tocar("BtnPesquisarAuditoria");
            Hospedeiro.Digitar("EtrPesquisa", "caf");
            // Picks the first search result.
            Hospedeiro.TocarItem(1);
            Hospedeiro.Tocar("BtnConfirmarPesquisa");
            // The popup opens at 1, and two "+" taps bring it to 3.
            Lancar("Adicionar", "+", "+");
            Assert.Equal(new[] { "31:3" }, Lista());
            Assert.True(Ver<Button>("BtnEnviar").IsEnabled);

            // Hardware scanner: opens the search with the read; one label.
            Hospedeiro.Ler("7891000000014");
            // The hardware read lands in the search entry.
            Assert.Equal("7891000000014", Ver<Entry>("EtrPesquisa").Text);
            Hospedeiro.TocarItem(1);
            Hospedeiro.Tocar("BtnConfirmarPesquisa");
            Lancar("Adicionar");
            // The newer row, 11, is listed before 31.
            Assert.Equal(new[] { "11:1", "31:3" }, Lista());

            // Camera: the coffee again, 25 on the keypad (no comma): the labels add up to 28 and it goes first.
            Hospedeiro.Tocar("BtnScannerAuditoria");
            ((ZXing.Net.Mobile.Forms.ZXingScannerView)Hospedeiro.Achar("scanView")).RaiseScanResult(new ZXing.Result("7891000000038", null, null, ZXing.BarcodeFormat.EAN_13));
            // Runs the main-thread work queued by the scan handler, so the search page is there
            // before the next tap.
            Hospedeiro.Processar();
            Hospedeiro.TocarItem(1);
            Hospedeiro.Tocar("BtnConfirmarPesquisa");
            // Shows the labels already queued for this product (3).
            Assert.Equal("Etiquetas adicionadas: 3", Ver<Label>("lblEtiquetas").Text);
            Hospedeiro.Tocar("lblQtdEtiquetas");
            // Label counts are whole numbers, so the comma key is disabled.
            Assert.False(Ver<Button>("BtnVirgula").IsEnabled);
            Hospedeiro.Tocar("2");
            Hospedeiro.Tocar("5");
            Hospedeiro.Tocar("Confirmar");
            Lancar("Adicionar");
            // 3 already queued plus 25 typed gives 28 on a single row, not a second row for 31.
            Assert.Equal(new[] { "31:28", "11:1" }, Lista());
            Assert.Contains("Qtd: 28", Hospedeiro.Descrever());
        }

        [Fact]
        public void EditarEExcluir_ZeroRemoveEExcluirPerguntaAntes()
        {
            using var aparelho = NaAuditoria(1, null, (11, 2), (31, 4));

            // Edit (the card's first visible button when printing is off): - gives 3.
            Hospedeiro.TocarItem(1, 1);
            // The edit popup starts at the stored count, 4.
            Assert.Equal("4", Ver<Label>("lblQtdEtiquetas").Text);
            Lancar("Confirmar", "-");
            // 4 minus 1 is 3, and the order of the list is unchanged.
            Assert.Equal(new[] { "31:3", "11:2" }, Lista());

            // Down to 0 the action reads "Remover" and removes the item.
            Hospedeiro.TocarItem(2, 1);
            // Card 2 is variation 11 with 2 labels, so two "-" taps take it to 0.
            Hospedeiro.Tocar("-");
            Hospedeiro.Tocar("-");
            Lancar("Remover");
            Assert.Equal(new[] { "31:3" }, Lista());

            // Delete asks first: "Voltar" keeps it, "Remover" removes it; the empty list disables the send.
            Hospedeiro.TocarItem(1, 2);
            // Delete opens a confirmation instead of removing the row at once.
            Assert.IsType<DisplayAlertPage>(Hospedeiro.Popups.Last());
            Hospedeiro.Tocar("Voltar");
            Assert.Equal(new[] { "31:3" }, Lista());
            Hospedeiro.TocarItem(1, 2);
            Hospedeiro.Tocar("Remover");
            Assert.Empty(Lista());
            Assert.True(Ver<StackLayout>("StkEmptyAuditoria").IsVisible);
            Assert.False(Ver<Button>("BtnEnviar").IsEnabled);
            // The disabled send button is also dimmed to half opacity.
            Assert.Equal(0.5, Ver<Button>("BtnEnviar").Opacity);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void Enviar_PostaAFilaELimpa(int tipo)
        {
            using var aparelho = NaAuditoria(tipo, null, (11, 2), (41, 1));

            Hospedeiro.Tocar("BtnEnviar");
            // Waits on the main-thread queue until the success snackbar text appears.
            Hospedeiro.Processar(() => Ver<Label>("LblSnackBar").Text == "Etiquetas enviadas com sucesso!");

            Assert.Empty(Lista());
            // Rows are ordered by variation so the comparison does not depend on the order of
            // arrival. A null price formats as empty, so type-1 strings end in a colon.
            var enviadas = aparelho.Servidor.Dados.Etiquetas.OrderBy(e => e.IdMercadoriaVariacao).Select(e => $"{e.IdUsuario}:{e.IdMercadoria}:{e.IdMercadoriaVariacao}:{e.QtdEtiquetas}:{e.Preco?.ToString(CultureInfo.InvariantCulture)}");
            // Type 2 sends item1..item3 (variation, labels, the catalogue's price).
            Assert.Equal(tipo == 1 ? new[] { "1:1:11:2:", "1:4:41:1:" } : new[] { "1:1:11:2:27.9", "1:4:41:1:39.9" }, enviadas);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void Enviar_FalhaMantemAFilaEAvisa(int tipo)
        {
            using var aparelho = NaAuditoria(tipo, null, (11, 2));
            // With the server stopped, the post cannot succeed.
            aparelho.Servidor.Parar();

            Hospedeiro.Tocar("BtnEnviar");
            // Waits until the failure alert is on the stack.
            Hospedeiro.Processar(() => Hospedeiro.Popups.Any(p => p is DisplayAlertPage));

            Assert.Contains("Falha ao enviar etiquetas!", Hospedeiro.Descrever());
            Hospedeiro.Tocar("BtnOk");
            Assert.Equal(new[] { "11:2" }, Lista());
            using var db = new SQLiteConnection(aparelho.Banco);
            // The failed send leaves the row stored on the device, not only on screen.
            Assert.Equal(1, db.Table<MercadoriaAuditoria>().Count());
        }

        [Fact]
        public void Enviar_EtiquetaForaDoCatalogo_AvisaEMantemAFila()
        {
            using var aparelho = NaAuditoria(2, null, (11, 2));
            // The product leaves the server's catalogue and the refresh takes it off the device.
            aparelho.Servidor.Dados.Mercadorias.RemoveAll(m => m.IdMercadoriaVariacao == 11);
            // Clearing the label makes the wait below see the new message rather than an old one.
            Ver<Label>("LblSnackBar").Text = null;
            Hospedeiro.Tocar("BtnAtualizar");
            Assert.True(Hospedeiro.Processar(() => Ver<Label>("LblSnackBar").Text == "Dados atualizados com sucesso!"));
            // The refresh leaves the audit tab, so the test goes back to it.
            Hospedeiro.Tocar("FrmAuditoria");

            Hospedeiro.Tocar("BtnEnviar");
            Assert.True(Hospedeiro.Processar(() => Hospedeiro.Popups.Any(p => p is DisplayAlertPage)));
            Assert.Contains("Falha ao enviar etiquetas!", Hospedeiro.Descrever());
            Hospedeiro.Tocar("BtnOk");
            Assert.Empty(Hospedeiro.Popups);
            // The queued row for the product that left the catalogue is kept.
            Assert.Equal(new[] { "11:2" }, Lista());
        }

        [Fact]
        public void AlterarPreco_RecusaDoServidorAvisa()
        {
            using var aparelho = NaAuditoria(2);
            // The flag lets the popup offer the price edit button.
            using (var db = new SQLiteConnection(aparelho.Banco))
                db.Execute("UPDATE config_sistema SET FlagPermitirEditarPreco = 'T'");
            // The server no longer has the product: its reply is neither OK nor FALHA.
            aparelho.Servidor.Dados.Mercadorias.RemoveAll(m => m.IdMercadoriaVariacao == 31);
            Hospedeiro.Tocar("BtnPesquisarAuditoria");
            Hospedeiro.Digitar("EtrPesquisa", "caf");
            Hospedeiro.TocarItem(1);
            Hospedeiro.Tocar("BtnConfirmarPesquisa");
            Hospedeiro.Tocar("BtnEditarPreco");
            // Types 20 on the keypad.
            foreach (var tecla in new[] { "2", "0" }) Hospedeiro.Tocar(tecla);
            Hospedeiro.Tocar("Confirmar");
            Hospedeiro.Tocar("Alterar");

            // Processar returns whether the condition came true, and Descrever is shown if it did
            // not.
            Assert.True(Hospedeiro.Processar(() => Hospedeiro.Achar("Falha ao alterar preço!") != null), Hospedeiro.Descrever());
            Hospedeiro.Tocar("Ok");
            // After Ok only the launch popup is left, so the alert and the price popup have both
            // closed.
            Assert.IsType<AuditoriaLancamentoPopup>(Hospedeiro.Popups.Single());
        }

        [Fact]
        public void Imprimir_DescricaoEmDuasLinhasPrecoACodigo128EAvancos()
        {
            using var aparelho = NaAuditoria(1, Imprimindo, (41, 1));

            // With printing on, a card's first button prints instead of editing.
            Hospedeiro.TocarItem(1, 1);
            // Printing closes every popup, which marks the end of the job.
            Hospedeiro.Processar(() => !Hospedeiro.Popups.Any());

            // These are the fixed sequences around each expanded line, compared literally.
            var grande = "\u001d!\u0010\u001b!0\u001bE\u0001\u001dB\u0001\u001d|\u0006";
            var fim = "\n\u001bV\u0000\u001bE\u0000\u001d!\u0000\u001dB\u0000";
            // The barcode caption is centred in the 32 normal columns: 32 minus 13 digits is 19,
            // split as 9 spaces before and 10 after.
            Assert.Equal("\u001b@" + "\n\n"
                + grande + "----------------" + fim
                + grande + "Azeite extra vir" + fim
                + grande + "gem portugues 50" + fim
                + grande + "R$         39,90" + fim
                + "\n\u001dw\u0004\u001dhP\u001df\u0001\u001dH\u0000\u001dkI\u000f{B7891000000045" + "\u001b!\u0001" + "         7891000000045          \n"
                + grande + "----------------" + fim + "\n" + "\n\n\n", Impresso(aparelho));
        }

        [Fact]
        public void Imprimir_DescricaoCurtaGanhaUmaLinhaESemCodigoNaoHaBarras()
        {
            // Wider line sizes and no advances.
            var larga = new ConfigImpressoraModel { FlagImprimir = "T", Nome = "Etiq", LinhasNormal = 48, LinhasExpandido = 32, LinhasAvancoCabecalho = 0, LinhasAvancoRodape = 0 };
            using var aparelho = NaAuditoria(1, larga, (51, 1));

            Hospedeiro.TocarItem(1, 1);
            Hospedeiro.Processar(() => !Hospedeiro.Popups.Any());

            var impresso = Impresso(aparelho);
            // The 30-character description fits one 32-column expanded line and is padded with 2
            // spaces.
            Assert.Contains("Bacalhau do Porto salgado seco  \n\u001bV\u0000\u001bE\u0000\u001d!\u0000\u001dB\u0000\n\u001d!", impresso);
            // The price line is also 32 wide: "R$", 25 spaces and "89,00".
            Assert.Contains("R$                         89,00\n", impresso);
            // Item 51 produces no barcode command at all.
            Assert.DoesNotContain("\u001dk", impresso);
        }

        [Theory]
        [InlineData("F", "Etiq")]
        [InlineData("T", "")]
        [InlineData(null, null)]
        public void BotaoImprimir_SoComImpressaoLigadaEImpressoraNomeada(string flag, string nome)
        {
            // A null flag stores no setting. Flag "F", or an empty name, also turns printing off.
            using var aparelho = NaAuditoria(1, flag == null ? null : new ConfigImpressoraModel { FlagImprimir = flag, Nome = nome }, (41, 1));

            // The first visible button is then the edit one.
            Hospedeiro.TocarItem(1, 1);

            // Without a print button, the first button opens the edit popup.
            Assert.IsType<AuditoriaLancamentoPopup>(Hospedeiro.Popups.Last());
            Hospedeiro.Tocar("Voltar");
            // Nothing printed, so the output folder was never created.
            Assert.False(Directory.Exists(Path.Combine(aparelho.Pasta, "impressoras")));
        }

        [Fact]
        public void ConfigImpressao_PadroesSalvarEImpressaoDeTeste()
        {
            using var aparelho = NaAuditoria();
            Hospedeiro.Tocar("FrmAjustes");
            Hospedeiro.Tocar("BtnImpressora");
            Assert.IsType<ConfigImpressaoPage>(Hospedeiro.Pagina);
            // With no stored setting the page shows these defaults.
            Assert.Equal(new[] { "Não", "", "10", "10", "32", "16" }, new[] { "PckImprimir", "EtrNomeImpressora", "EtrTamanhoAvancoCabecalho", "EtrTamanhoAvancoRodape", "EtrTamanhoLinhaNormal", "EtrTamanhoLinhaExpandido" }.Select(n => Ver<Entry>(n).Text ?? ""));

            Hospedeiro.Tocar("BtnImprimir");
            // Choosing the first option stores "T", as the assertion below shows.
            Hospedeiro.TocarItem(1);
            Hospedeiro.Digitar("EtrNomeImpressora", "Etiq");
            Hospedeiro.Digitar("EtrTamanhoAvancoCabecalho", "1");
            Hospedeiro.Digitar("EtrTamanhoAvancoRodape", "0");
            Hospedeiro.Digitar("EtrTamanhoLinhaExpandido", "4");
            Hospedeiro.Tocar("Salvar");
            Assert.Contains("Salvo com sucesso!", Hospedeiro.Descrever());
            Hospedeiro.Tocar("BtnOk");
            using (var db = new SQLiteConnection(aparelho.Banco))
            {
                var c = db.Table<ConfigImpressoraModel>().Single();
                // The normal width was not touched and keeps its default of 32.
                Assert.Equal(("T", "Etiq", 32, 4, 1, 0), (c.FlagImprimir, c.Nome, c.LinhasNormal, c.LinhasExpandido, c.LinhasAvancoCabecalho, c.LinhasAvancoRodape));
            }

            // Letters in a size: a warning, for the save (which keeps the stored 32) and for the test print.
            Hospedeiro.Digitar("EtrTamanhoLinhaNormal", "abc");
            Hospedeiro.Tocar("Salvar");
            Assert.Contains("Informe apenas números", Hospedeiro.Descrever());
            Hospedeiro.Tocar("BtnOk");
            using (var db = new SQLiteConnection(aparelho.Banco))
                Assert.Equal(32, db.Table<ConfigImpressoraModel>().Single().LinhasNormal);
            Hospedeiro.Tocar("BtnImpressora");
            // The test print gets the same number warning.
            Assert.True(Hospedeiro.Processar(() => Hospedeiro.Popups.Any(p => p is DisplayAlertPage)));
            Hospedeiro.Tocar("BtnOk");
            // Deleting the file means the next Impresso reads only the next print.
            File.Delete(Path.Combine(aparelho.Pasta, "impressoras", "Etiq.bin"));
            Hospedeiro.Digitar("EtrTamanhoLinhaNormal", "32");

            // The test print uses the values on screen.
            Hospedeiro.Tocar("BtnImpressora");
            var impresso = Impresso(aparelho);
            Assert.StartsWith("\u001b@\u001b!\u0001Tamanho avanco cabecalho:\n\n", impresso);
            Assert.Contains("EEEE\n", impresso);
            // The test line is as long as the normal width on screen, 32 characters.
            Assert.Contains(new string('N', 32) + "\n", impresso);
            Assert.Contains("{B7890000000001", impresso);
            Assert.EndsWith("Tamanho avanco rodape:\n\n", impresso);

            // A printer that is not paired gives no connection.
            Assert.False(new ElreTo.Utils.ImpressoraEscPos("Outra").Conectar());
        }
    }
}
