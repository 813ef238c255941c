using System;
using System.Collections.Generic;
using System.Linq;
using ElreTo.Models;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace ElreTo.Tests
{
    /// <summary>
    /// "Enviar" on the open inventory 101 of the seed (company 1, count 1), after logging in as joao.
    /// </summary>
    public class EnvioTests
    {
        /// <summary>
        /// Post and Excluir are compared with the Rota of each request in Servidor.Recebidos, and
        /// Sucesso with the toast text.
        /// </summary>
        const string Post = "POST /v5/inventario/post", Excluir = "GET /v5/inventario/excluir", Sucesso = "Mercadorias enviadas com sucesso!";

        // The settings row the settings page leaves (integration type, host), then the login through the screen.
        static Aparelho Entrar(int tipo)
        {
            var aparelho = new Aparelho();
            // The rows are written before Lancar, so they are already in the file when the app
            // first opens it.
            using (var db = new SQLiteConnection(aparelho.Banco))
            {
                db.CreateTable<ConfigSistemaModel>();
                db.CreateTable<EmpresaModel>();
                db.Insert(new ConfigSistemaModel { Id = 1, TipoIntegracao = tipo, Host = "localhost:" + new Uri(aparelho.Servidor.Url).Port, IdEmpresa = 1 });
                db.Insert(new EmpresaModel { IdEmpresa = 1, CnpjCpf = "11222333000181", Fantasia = "Mercado Bom Preço", CodigoApi = "BP-7F3A-2C91" });
            }
            aparelho.Lancar();
            Hospedeiro.Digitar("etrUsuario", "joao");
            Hospedeiro.Digitar("etrSenha", "1234");
            Hospedeiro.Tocar("BtnEntrar");
            // Processar with a condition returns whether the condition came true. On failure, the
            // assertion message is the current screen.
            Assert.True(Hospedeiro.Processar(() => Toast() == "Dados atualizados com sucesso!"), Hospedeiro.Descrever());
            Hospedeiro.Processar();
            return aparelho;
        }

        // Counted lines as the counting leaves them: n lines (the newest last), then the deleted ones.
        static List<MercadoriaInventario> Contar(Aparelho aparelho, int n, params MercadoriaInventario[] excluidas)
        {
            // Line i gets IdMercadoria i, variation i*10+1, IdSequencia i and Qtd i, each a minute
            // after the one before. For i = 3 that is 3, 31, 3, 3.
            var linhas = Enumerable.Range(1, n).Select(i => new MercadoriaInventario
            {
                IdEmpresa = 1, IdInventario = 101, IdContagem = 1, IdUsuario = 1, IdMercadoria = i, IdMercadoriaVariacao = i * 10 + 1,
                IdSequencia = i, Descricao = "Linha " + i, CodigoBarras = "", Qtd = i, DataHora = new DateTime(2024, 3, 5).AddMinutes(i)
            }).Concat(excluidas).ToList();
            using (var db = new SQLiteConnection(aparelho.Banco)) db.InsertAll(linhas);
            return linhas;
        }

        /// <summary>
        /// A deleted line has no IdSequencia set and always has Qtd 7. The enviada argument chooses
        /// whether it counts as already sent.
        /// </summary>
        static MercadoriaInventario Excluida(int idMercadoria, bool enviada) => new MercadoriaInventario
        {
            IdEmpresa = 1, IdInventario = 101, IdContagem = 1, IdUsuario = 1, IdMercadoria = idMercadoria, IdMercadoriaVariacao = idMercadoria * 10 + 1,
            Descricao = "Excluída", CodigoBarras = "", Qtd = 7, FlagExcluido = true, FlagEnviado = enviada, DataHora = new DateTime(2024, 3, 5)
        };

        static List<MercadoriaInventario> Locais(Aparelho aparelho)
        {
            using var db = new SQLiteConnection(aparelho.Banco);
            return db.Table<MercadoriaInventario>().ToList();
        }

        // The home page's toast keeps its last text.
        static string Toast() => (Hospedeiro.Achar("LblSnackBar") as Label)?.Text;

        /// <summary>
        /// The cast throws when the element found is not a T.
        /// </summary>
        static T Na<T>(string nome) where T : Element => (T)Hospedeiro.Achar(nome);

        static void Enviar(Func<bool> ate)
        {
            // Opens the first list item, the inventory, and checks that its goods panel is showing
            // before Send is tapped.
            Hospedeiro.TocarItem(1);
            Assert.True(Na<VisualElement>("StkInventarioMercadorias").IsVisible);
            Hospedeiro.Tocar("BtnEnviarInventario");
            Assert.True(Hospedeiro.Processar(ate), Hospedeiro.Descrever());
        }

        [Fact]
        public void Enviar_Tipo1_PaginasDe150_MarcaEnviadas_ExcluidasUmaAUma_VoltaALista()
        {
            using var aparelho = Entrar(1);
            Contar(aparelho, 300, Excluida(901, false), Excluida(902, true));

            Enviar(() => Toast() == Sucesso);

            var pedidos = aparelho.Servidor.Recebidos;
            // 300 lines: two full pages, then the empty page that a full last page calls for.
            Assert.Equal(new[] { 150, 150, 0 }, pedidos.Where(p => p.Rota == Post).Select(p => Newtonsoft.Json.Linq.JArray.Parse(p.Corpo).Count));
            // Only the deleted line not yet sent goes, after the pages.
            Assert.Equal(Excluir, pedidos.Last().Rota);
            Assert.Single(pedidos, p => p.Rota == Excluir);
            // Only 901 reaches the deletion route; 902 was already marked sent.
            Assert.Single(aparelho.Servidor.Dados.Exclusoes, x => x.IdMercadoria == 901 && x.Quantidade == 7);
            // Every line reached the server once, and every line is marked sent.
            var contagens = aparelho.Servidor.Dados.Contagens.Where(c => c.IdInventario == 101).ToList();
            // Sorted sequences equal to 1..300 mean no line was lost or sent twice.
            Assert.Equal(Enumerable.Range(1, 300), contagens.Select(c => c.IdSequencia).OrderBy(s => s));
            // Since Qtd equals i, the total must be 1+2+…+300 = 45150.
            Assert.Equal(Enumerable.Range(1, 300).Sum(), contagens.Sum(c => c.Qtd));
            Assert.All(Locais(aparelho), l => Assert.True(l.FlagEnviado));
            // Back on the list, with no popup left.
            Assert.False(Na<VisualElement>("StkInventarioMercadorias").IsVisible);
            Assert.True(!Hospedeiro.Popups.Any(), Hospedeiro.Descrever());

            // Reopened: nothing pending, so Send is off and the lines are read-only.
            Hospedeiro.TocarItem(1);
            Assert.False(Na<VisualElement>("BtnEnviarInventario").IsEnabled);
            // The second tap opens a line, and its read-only message is on the screen.
            Hospedeiro.TocarItem(1);
            Assert.Contains("sincronizada", Hospedeiro.Descrever());
        }

        [Fact]
        public void Enviar_Tipo1_ContadaDeNovoDepois_FicaPendenteEOServidorGuardaAsDuas()
        {
            using var aparelho = Entrar(1);
            Contar(aparelho, 1);
            Enviar(() => Toast() == Sucesso);

            // The sent line is read-only: a new camera read of the product (quick mode) starts a new pending line.
            Hospedeiro.TocarItem(1);
            Hospedeiro.Tocar("BtnScannerInventario");
            // The read has to be an EAN_13 code, for when the options limit the formats. It
            // produces a line with IdSequencia 2.
            Na<ZXing.Net.Mobile.Forms.ZXingScannerView>("scanView").RaiseScanResult(new ZXing.Result("7891000000014", null, null, ZXing.BarcodeFormat.EAN_13));
            Assert.True(Hospedeiro.Processar(() => Locais(aparelho).Count == 2), Hospedeiro.Descrever());
            Assert.False(Locais(aparelho).Single(l => l.IdSequencia == 2).FlagEnviado);
            Assert.True(Na<VisualElement>("BtnEnviarInventario").IsEnabled);

            // Clearing the toast means the wait below only passes on a new success message.
            Na<Label>("LblSnackBar").Text = "";
            Hospedeiro.Tocar("BtnEnviarInventario");
            Assert.True(Hospedeiro.Processar(() => Toast() == Sucesso), Hospedeiro.Descrever());
            Assert.Equal(new[] { 1, 2 }, aparelho.Servidor.Dados.Contagens.Select(c => c.IdSequencia).OrderBy(q => q));
            Assert.All(Locais(aparelho), l => Assert.True(l.FlagEnviado));
        }

        [Fact]
        public void Enviar_Tipo1_SemResposta_MostraFalhaEDeixaTudoPendente()
        {
            using var aparelho = Entrar(1);
            Contar(aparelho, 2, Excluida(901, false));
            // With the server stopped, the posts get no response.
            aparelho.Servidor.Parar();

            Enviar(() => Hospedeiro.Descrever().Contains("Falha ao enviar mercadorias!"));
            // Dismisses the failure alert. The lines must stay unsent, and the goods panel must
            // stay open.
            Hospedeiro.Tocar("Ok");

            Assert.All(Locais(aparelho), l => Assert.False(l.FlagEnviado));
            Assert.True(Na<VisualElement>("StkInventarioMercadorias").IsVisible);
            Assert.True(!Hospedeiro.Popups.Any(), Hospedeiro.Descrever());
        }

        [Fact]
        public void Enviar_Tipo1_InventarioEncerrado_AvisaAtualizaEVoltaALista()
        {
            using var aparelho = Entrar(1);
            Contar(aparelho, 3, Excluida(901, false));
            // The inventory is closed on the server only, so the local copy still shows it as open
            // when Send is tapped.
            aparelho.Servidor.Dados.Inventarios.Single(i => i.IdInventario == 101).StatusInventario = "E";

            Enviar(() => Hospedeiro.Descrever().Contains("O inventário foi encerrado!"));
            Hospedeiro.Tocar("Ok");
            // After Ok, the app refreshes and returns to the list. The extra Processar lets work
            // still due after that settle.
            Assert.True(Hospedeiro.Processar(() => !Na<VisualElement>("StkInventarioMercadorias").IsVisible && !Hospedeiro.Popups.Any()), Hospedeiro.Descrever());
            Hospedeiro.Processar();

            // The refresh brought the closed status; nothing was counted nor deleted on the server.
            using (var db = new SQLiteConnection(aparelho.Banco)) Assert.Equal("E", db.Find<InventarioModel>(101).StatusInventario);
            Assert.DoesNotContain(aparelho.Servidor.Recebidos, p => p.Rota == Excluir);
            Assert.Empty(aparelho.Servidor.Dados.Contagens);
            Assert.All(Locais(aparelho), l => Assert.False(l.FlagEnviado));
        }

        [Fact]
        public void Enviar_Tipo2_SoPostaAsPaginasEFechaOCarregando()
        {
            using var aparelho = Entrar(2);
            Contar(aparelho, 2, Excluida(901, false));

            // Type 2 shows no toast, so the wait is for both lines on the server and the loading
            // popup gone.
            Enviar(() => aparelho.Servidor.Dados.Contagens.Count == 2 && !Hospedeiro.Popups.Any());
            Hospedeiro.Processar();

            // No deletion pass, no toast, no return to the list, and the lines are not marked.
            Assert.DoesNotContain(aparelho.Servidor.Recebidos, p => p.Rota == Excluir);
            Assert.NotEqual(Sucesso, Toast());
            Assert.True(Na<VisualElement>("StkInventarioMercadorias").IsVisible);
            Assert.All(Locais(aparelho), l => Assert.False(l.FlagEnviado));
        }
    }
}
