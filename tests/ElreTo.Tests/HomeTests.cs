/*
 * These tests check the home page by driving the whole app on a simulated device. NaHome builds an
 * Aparelho, seeds its SQLite file, launches the app, logs in and waits for the home page's opening
 * refresh to end. Tests then act through the static Hospedeiro helper, which always works on the
 * current page and finds elements by name. Between taps, tests change aparelho.Servidor.Dados to
 * control what the next refresh receives. Config reopens the database so that assertions see what
 * the app actually saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElreTo.Models;
using ElreTo.Pages.Comum;
using ElreTo.Pages.Config;
using ElreTo.Pages.Home;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace ElreTo.Tests
{
    public class HomeTests
    {
        /// <summary>
        /// Snackbar text that signals a finished refresh; NaHome and the refresh tests wait on it
        /// or compare LblSnackBar against it.
        /// </summary>
        const string Sucesso = "Dados atualizados com sucesso!";

        /// <summary>
        /// Configured (settings row 1: host of the server stand-in, company 1, last update 2024-01-01) and logged
        /// in as joao through the login page; returns on the home page once its opening refresh has ended.
        /// `semear` adds rows (or changes the settings) before the app starts.
        /// </summary>
        public static Aparelho NaHome(Action<Aparelho, SQLiteConnection, ConfigSistemaModel> semear = null)
        {
            var aparelho = new Aparelho();
            // Seeding happens before Lancar so the app finds its settings at startup, and the
            // using closes this connection before the app opens the same file.
            using (var db = new SQLiteConnection(aparelho.Banco))
            {
                db.CreateTable<ConfigSistemaModel>();
                db.CreateTable<MercadoriaInventario>();
                db.CreateTable<EmpresaModel>();
                // Host points at localhost on the port of the server's URL, so app refreshes reach
                // the test server; the old update date lets tests see a successful refresh move it
                // forward.
                var config = new ConfigSistemaModel { Id = 1, Host = "localhost:" + new Uri(aparelho.Servidor.Url).Port, IdEmpresa = 1, DataAtualizacaoCadastros = new DateTime(2024, 1, 1) };
                // semear runs before InsertOrReplace, so any change it makes to config is saved
                // with the row, and its inserts share this connection.
                semear?.Invoke(aparelho, db, config);
                db.InsertOrReplace(config);
            }
            aparelho.Lancar();
            // The login page appears asynchronously after Lancar, so typing starts only once its
            // user entry exists.
            Hospedeiro.Processar(() => Hospedeiro.Achar("etrUsuario") != null);
            Hospedeiro.Digitar("etrUsuario", "joao");
            Hospedeiro.Digitar("etrSenha", "1234");
            Hospedeiro.Tocar("BtnEntrar");
            Hospedeiro.Processar(() => Hospedeiro.Pagina is HomePage);
            Assert.True(Hospedeiro.Pagina is HomePage, Hospedeiro.Descrever());
            // NaHome waits for either the success snackbar or an alert, so it returns whatever the
            // opening refresh's outcome was and leaves each test to assert which one happened.
            Hospedeiro.Processar(() => Texto("LblSnackBar") == Sucesso || Hospedeiro.Popups.Any(p => p is DisplayAlertPage));
            return aparelho;
        }

        /// <summary>
        /// The cast throws if the named element has another type; a null from Achar passes through
        /// and fails later, where the caller reads a member.
        /// </summary>
        static T Ver<T>(string nome) where T : Element => (T)Hospedeiro.Achar(nome);
        static string Texto(string nome) => Ver<Label>(nome).Text;
        /// <summary>
        /// Descriptions come in ItemsSource order, which is the order shown on screen; a null
        /// ItemsSource throws here.
        /// </summary>
        static List<string> Inventarios() => Ver<CollectionView>("ClvInventario").ItemsSource.Cast<InventarioModel>().Select(i => i.Descricao).ToList();
        /// <summary>
        /// A null ItemsSource counts as no lines, so a page that has not filled the list yields an
        /// empty list instead of throwing.
        /// </summary>
        static List<string> Linhas() => (Ver<ListView>("listMercadorias").ItemsSource?.Cast<MercadoriaInventario>() ?? Enumerable.Empty<MercadoriaInventario>()).Select(m => m.Descricao).ToList();
        /// <summary>
        /// A new connection on each call means the row read is whatever the app last wrote, not an
        /// object kept from seeding.
        /// </summary>
        static ConfigSistemaModel Config(Aparelho a) { using var db = new SQLiteConnection(a.Banco); return db.Find<ConfigSistemaModel>(1); }

        /// <summary>
        /// minuto serves as merchandise id, variation id and the minute of DataHora, so lines
        /// seeded with different minutes never collide on ids.
        /// </summary>
        static MercadoriaInventario Linha(int inventario, int contagem, string descricao, bool enviado, int minuto) =>
            new MercadoriaInventario { IdEmpresa = 1, IdInventario = inventario, IdContagem = contagem, IdMercadoria = minuto, IdMercadoriaVariacao = minuto, Descricao = descricao, Qtd = 1, FlagEnviado = enviado, DataHora = new DateTime(2024, 3, 5, 10, minuto, 0) };

        [Fact]
        public void Atualizar_AoAbrirEPeloBotao_MostraOQueOServidorTem()
        {
            using var aparelho = NaHome();

            // The opening refresh alone must fill the inventory list and the merchandise table and
            // must push the update date past the seeded one.
            Assert.Equal(Sucesso, Texto("LblSnackBar"));
            Assert.Equal(new[] { "Inventário geral de março" }, Inventarios());
            var primeira = Config(aparelho).DataAtualizacaoCadastros;
            Assert.True(primeira > new DateTime(2024, 1, 1));
            using (var db = new SQLiteConnection(aparelho.Banco))
                Assert.Equal(5, db.Table<MercadoriaModel>().Count());

            // Server inventory 103 is added only after opening, so it can appear only if the
            // button triggers a fresh download.
            aparelho.Servidor.Dados.Inventarios.Add(new Servidor.Inventario { IdInventario = 103, IdEmpresa = 1, Descricao = "Inventário da padaria", DescricaoLocalEstoque = "Padaria", StatusInventario = "A", ContagemAtual = 1, StatusContagem = "A" });
            // Clearing the label makes the wait below succeed only on a new snackbar, not on the
            // one left by the opening refresh.
            Ver<Label>("LblSnackBar").Text = null;
            Hospedeiro.Tocar("BtnAtualizar");
            Hospedeiro.Processar(() => Texto("LblSnackBar") == Sucesso);

            Assert.Equal(new[] { "Inventário geral de março", "Inventário da padaria" }, Inventarios());
            Assert.True(Config(aparelho).DataAtualizacaoCadastros > primeira);
        }

        [Fact]
        public void Atualizar_FalhaDoServidor_AvisaEGuardaAUltimaAtualizacao()
        {
            using var aparelho = NaHome();
            var ultima = Config(aparelho).DataAtualizacaoCadastros;

            // The same inventory twice: the local insert fails after the table was cleared.
            aparelho.Servidor.Dados.Inventarios.Add(aparelho.Servidor.Dados.Inventarios.First(i => i.IdEmpresa == 1));
            Hospedeiro.Tocar("BtnAtualizar");
            Hospedeiro.Processar(() => Hospedeiro.Popups.Any(p => p is DisplayAlertPage));
            Assert.Contains("Falha ao atualizar dados!", Hospedeiro.Descrever());
            Hospedeiro.Tocar("BtnOk");
            // A failed refresh must not record a new last-update date.
            Assert.Equal(ultima, Config(aparelho).DataAtualizacaoCadastros);

            // With the server stopped, the second attempt fails on the connection rather than on
            // the local insert, and both failures must end the same way.
            aparelho.Servidor.Parar();
            // The snackbar is cleared so the null check further down proves no success message was
            // shown after the failure.
            Ver<Label>("LblSnackBar").Text = null;

            Hospedeiro.Tocar("BtnAtualizar");
            Hospedeiro.Processar(() => Hospedeiro.Popups.Any(p => p is DisplayAlertPage));

            Assert.Contains("Falha ao atualizar dados!", Hospedeiro.Descrever());
            Hospedeiro.Tocar("BtnOk");
            Assert.Empty(Hospedeiro.Popups);
            Assert.Equal(ultima, Config(aparelho).DataAtualizacaoCadastros);
            Assert.Null(Texto("LblSnackBar"));
            // The inventory list on screen still shows what the last successful refresh brought.
            Assert.Equal(new[] { "Inventário geral de março" }, Inventarios());
        }

        [Fact]
        public void Atualizar_SemInventariosNoServidor_ContaComoSucessoEMostraListaVazia()
        {
            // Clearing the server inventories before launch makes the opening refresh download an
            // empty list.
            using var aparelho = NaHome((a, db, c) => a.Servidor.Dados.Inventarios.Clear());

            Assert.Equal(Sucesso, Texto("LblSnackBar"));
            Assert.True(Config(aparelho).DataAtualizacaoCadastros > new DateTime(2024, 1, 1));
            // An empty result shows the empty-state layout in place of the collection; it is not
            // treated as an error.
            Assert.True(Ver<StackLayout>("StkEmptyInventario").IsVisible);
            Assert.False(Ver<CollectionView>("ClvInventario").IsVisible);
        }

        [Fact]
        public void Atualizar_Integracao2_PeloCodigoDaApi()
        {
            using var aparelho = NaHome((a, db, c) =>
            {
                // Integration type 2 plus a company row carrying an API code makes the refresh
                // identify the company by that code.
                c.TipoIntegracao = 2;
                db.Insert(new EmpresaModel { IdEmpresa = 1, CodigoApi = "BP-7F3A-2C91" });
            });
            Assert.Equal(Sucesso, Texto("LblSnackBar"));
            Assert.Equal(new[] { "Inventário geral de março" }, Inventarios());

            // A code the server no longer knows: the refresh fails and the last update stays.
            var ultima = Config(aparelho).DataAtualizacaoCadastros;
            aparelho.Servidor.Dados.Empresas[0].CodigoApi = "OUTRO";
            Hospedeiro.Tocar("BtnAtualizar");
            Hospedeiro.Processar(() => Hospedeiro.Popups.Any(p => p is DisplayAlertPage));
            Assert.Contains("Falha ao atualizar dados!", Hospedeiro.Descrever());
            Hospedeiro.Tocar("BtnOk");
            Assert.Equal(ultima, Config(aparelho).DataAtualizacaoCadastros);
        }

        [Fact]
        public void ListaDeInventarios_EncerradosAlternaRotuloEIcone()
        {
            using var aparelho = NaHome();
            // The glyph is kept from before the first tap so the second tap can be checked to
            // restore it.
            var icone = ((FontImageSource)Ver<Image>("ImgFiltroEncerrados").Source).Glyph;

            // Showing closed inventories adds server inventory 102 after the open one, and the
            // label and icon switch to the hide state.
            Hospedeiro.Tocar("BtnEncerrados");
            Assert.Equal(new[] { "Inventário geral de março", "Inventário do depósito" }, Inventarios());
            Assert.Equal("Ocultar Encerrados", Texto("lblFiltroEncerrados"));
            Assert.Equal(Application.Current.Resources["ocultar"], ((FontImageSource)Ver<Image>("ImgFiltroEncerrados").Source).Glyph);

            Hospedeiro.Tocar("BtnEncerrados");
            Assert.Equal(new[] { "Inventário geral de março" }, Inventarios());
            Assert.Equal("Exibir Encerrados", Texto("lblFiltroEncerrados"));
            Assert.Equal(icone, ((FontImageSource)Ver<Image>("ImgFiltroEncerrados").Source).Glyph);
        }

        [Theory]
        [InlineData(360, 2)]
        [InlineData(700, 3)]
        public void ListaDeInventarios_ColunasPelaLargura(double largura, int colunas)
        {
            using var aparelho = NaHome();
            // Laying the page out at a given width makes it recompute the grid span: 360 gives 2
            // columns and 700 gives 3.
            Hospedeiro.Pagina.Layout(new Rectangle(0, 0, largura, 640));
            Assert.Equal(colunas, ((GridItemsLayout)Ver<CollectionView>("ClvInventario").ItemsLayout).Span);
        }

        [Fact]
        public void AbrirInventario_MostraCabecalhoELinhasDaContagemAtualPendentesPrimeiro_VoltarRetornaALista()
        {
            // Four lines are seeded, but only the two of inventory 101 in count 1 belong to its
            // current count; the count-2 line and the inventory-102 line must stay hidden.
            using var aparelho = NaHome((a, db, c) => db.InsertAll(new[] {
                Linha(101, 1, "Arroz enviado", true, 30), Linha(101, 1, "Feijão pendente", false, 10),
                Linha(101, 2, "Outra contagem", false, 20), Linha(102, 1, "Outro inventário", false, 20) }));

            // Item 1 is the first card in the list, inventory 101.
            Hospedeiro.TocarItem(1);

            Assert.Equal("Inventário geral de março", Texto("LblTituloInventario"));
            Assert.Equal("Loja", Texto("lblLocalEstoque"));
            // The header date is compared in the default DateTime.ToString format, so this
            // assertion follows the current culture.
            Assert.Equal(new DateTime(2024, 3, 4, 8, 30, 0).ToString(), Texto("lblData"));
            // The pending line is listed above the sent one.
            Assert.Equal(new[] { "Feijão pendente", "Arroz enviado" }, Linhas());
            foreach (var nome in new[] { "BtnScannerInventario", "BtnPesquisarInventario", "StkModoRapido", "BtnVoltarInventario" })
                Assert.True(Ver<VisualElement>(nome).IsVisible, nome);
            Assert.True(Ver<VisualElement>("BtnFiltrarInventario").IsEnabled);
            // While an inventory is open, the closed-inventory toggle is hidden; going back
            // restores the list view and hides the line area and the send button.
            Assert.False(Ver<VisualElement>("BtnEncerrados").IsVisible);

            Hospedeiro.Tocar("BtnVoltarInventario");
            Assert.Equal("Inventário", Texto("LblTituloInventario"));
            Assert.True(Ver<VisualElement>("ClvInventario").IsVisible);
            Assert.True(Ver<VisualElement>("BtnEncerrados").IsVisible);
            Assert.False(Ver<VisualElement>("StkInventarioMercadorias").IsVisible);
            Assert.False(Ver<VisualElement>("BtnEnviarInventario").IsVisible);
        }

        [Fact]
        public void AbrirInventarioEncerrado_SomenteLeitura()
        {
            // Inventory 102 is closed, so it appears only after BtnEncerrados, and it is item 2 at
            // that point; the seeded line uses count 2, its current count.
            using var aparelho = NaHome((a, db, c) => db.Insert(Linha(102, 2, "Pendente", false, 10)));
            Hospedeiro.Tocar("BtnEncerrados");

            Hospedeiro.TocarItem(2);

            Assert.Equal("Inventário do depósito", Texto("LblTituloInventario"));
            Assert.Equal(new[] { "Pendente" }, Linhas());
            // A closed inventory is read-only, so the scanner, search and fast-mode controls are
            // hidden.
            foreach (var nome in new[] { "BtnScannerInventario", "BtnPesquisarInventario", "StkModoRapido" })
                Assert.False(Ver<VisualElement>(nome).IsVisible, nome);
            // Tapping filter and send opens no popup, and the send button keeps the half opacity
            // of its disabled look.
            Hospedeiro.Tocar("BtnFiltrarInventario");
            Hospedeiro.Tocar("BtnEnviarInventario");
            Assert.Empty(Hospedeiro.Popups);
            Assert.Equal(0.5, Ver<VisualElement>("BtnEnviarInventario").Opacity);
        }

        [Fact]
        public void FiltroDasLinhas_TodosEnviadosPendentes_EnviarSegueAsPendentes()
        {
            using var aparelho = NaHome((a, db, c) => db.InsertAll(new[] { Linha(101, 1, "Enviada", true, 30), Linha(101, 1, "Pendente", false, 10) }));
            Hospedeiro.TocarItem(1);
            var enviar = Ver<VisualElement>("BtnEnviarInventario");

            // Filter option 1 shows all lines, 2 shows sent lines and 3 shows pending lines; send
            // stays enabled in each case because one pending line exists.
            foreach (var (opcao, esperadas) in new[] { (2, new[] { "Enviada" }), (3, new[] { "Pendente" }), (1, new[] { "Pendente", "Enviada" }) })
            {
                Hospedeiro.Tocar("BtnFiltrarInventario");
                Hospedeiro.TocarItem(opcao);
                Assert.Empty(Hospedeiro.Popups);
                Assert.Equal(esperadas, Linhas());
                Assert.True(enviar.IsEnabled);
            }

            // No pending line left: sending is off, whatever the filter shows.
            using (var db = new SQLiteConnection(aparelho.Banco))
                db.Execute("update mercadoria_inventario set FlagEnviado = 1");
            Hospedeiro.Tocar("BtnFiltrarInventario");
            Hospedeiro.TocarItem(3);
            Assert.Empty(Linhas());
            Assert.False(enviar.IsEnabled);
            Assert.Equal(0.5, enviar.Opacity);
        }

        [Fact]
        public void ModoRapido_GravaFlagNaConfiguracao()
        {
            // Seeding "F" makes the checkbox open unchecked; each tap writes "T" or "F" to
            // settings row 1 right away.
            using var aparelho = NaHome((a, db, c) => c.FlagModoRapido = "F");
            Hospedeiro.TocarItem(1);
            Assert.False(Ver<CheckBox>("CbxModoRapido").IsChecked);

            Hospedeiro.Tocar("CbxModoRapido");
            Assert.Equal("T", Config(aparelho).FlagModoRapido);
            Hospedeiro.Tocar("CbxModoRapido");
            Assert.Equal("F", Config(aparelho).FlagModoRapido);
        }

        [Fact]
        public void Abas_InventarioAuditoriaEConfiguracoes()
        {
            using var aparelho = NaHome();
            Hospedeiro.TocarItem(1);

            // The Frm elements are the tab frames, and each tap swaps which grid is visible.
            Hospedeiro.Tocar("FrmAuditoria");
            Assert.True(Ver<VisualElement>("GrdAuditoria").IsVisible);
            Assert.False(Ver<VisualElement>("GrdInventario").IsVisible);

            // Voltar à aba de inventário deixa a contagem aberta: o cabeçalho volta ao da lista.
            Hospedeiro.Tocar("FrmInventario");
            // The header switch is not immediate, so the test waits for it before checking
            // visibility.
            Hospedeiro.Processar(() => Texto("LblTituloInventario") == "Inventário");
            Assert.True(Ver<VisualElement>("GrdInventario").IsVisible);
            Assert.False(Ver<VisualElement>("GrdAuditoria").IsVisible);
            // With the header back in list mode, the line filter is hidden and the closed toggle
            // returns.
            Assert.False(Ver<VisualElement>("BtnFiltrarInventario").IsVisible);
            Assert.True(Ver<VisualElement>("BtnEncerrados").IsVisible);

            // The settings tab pushes ConfigPage, and Voltar pops back to the home page.
            Hospedeiro.Tocar("FrmAjustes");
            Assert.IsType<ConfigPage>(Hospedeiro.Pagina);
            Hospedeiro.Voltar();
            Assert.IsType<HomePage>(Hospedeiro.Pagina);
        }
    }
}
