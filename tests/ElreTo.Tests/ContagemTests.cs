/*
 * Counts goods in an inventory opened from the home page. Each test writes settings row 1 with
 * flag values, logs in, waits for the data refresh and opens the inventory. It then drives reads
 * from the scanner, the camera and the product search, and checks the rows stored in
 * mercadoria_inventario along with the sound, vibration and snackbar feedback. Private HomePage
 * properties are read through reflection: IsScanning tells when a read has finished, and the audio
 * players are loaded with distinct one-byte streams. Vibration.Vibracoes and
 * CrossSimpleAudioPlayer.Tocados are static, so tests compare them against a baseline or the last
 * entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ElreTo.Models;
using ElreTo.Pages.Comum;
using ElreTo.Pages.Home;
using ElreTo.Pages.Inventario;
using Plugin.SimpleAudioPlayer;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using H = Hospedeiro;

namespace ElreTo.Tests
{
    /// <summary>Counting goods in the open inventory 101 of the seed (company 1, user joao).</summary>
    public class ContagemTests
    {
        /// <summary>
        /// These are the barcodes of four seeded goods; the digit-check test also uses ARROZ
        /// without its final digit.
        /// </summary>
        const string ARROZ = "7891000000014", FEIJAO = "7891000000021", CAFE = "7891000000038", AZEITE = "7891000000045";
        /// <summary>
        /// Marker bytes only, loaded one into each player so UltimoSom can tell which sound played
        /// last.
        /// </summary>
        const byte BEEP = 1, FAIL = 2;

        /// <summary>
        /// The property must be a non-public instance property; a wrong name makes GetProperty
        /// return null and GetValue throw.
        /// </summary>
        static object Membro(HomePage p, string nome) => typeof(HomePage).GetProperty(nome, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p);

        // Settings row 1 for the stand-in, then launch, log in, wait for the refresh and open the inventory.
        // The page's two players get one byte each, so CrossSimpleAudioPlayer.Tocados tells beep from fail.
        static HomePage Abrir(Aparelho a, string modoRapido = "T", string digito = "", string editarPreco = "F", string estoque = "T", bool inventario = true)
        {
            // Flags are "T"/"F" strings, and an empty digito leaves the check-digit matching off
            // (see the last test).
            using (var db = new SQLiteConnection(a.Banco))
            {
                db.CreateTable<ConfigSistemaModel>();
                db.Insert(new ConfigSistemaModel { Id = 1, Host = "localhost:" + new Uri(a.Servidor.Url).Port, IdEmpresa = 1, FlagModoRapido = modoRapido,
                    FlagDigitoVerificador = digito, FlagPermitirEditarPreco = editarPreco, FlagPermitirVisualizarEstoque = estoque });
            }
            a.Lancar();
            H.Digitar("etrUsuario", "joao");
            H.Digitar("etrSenha", "1234");
            H.Tocar("BtnEntrar");
            // Waiting for the refresh message ensures the local goods table is filled before any
            // read.
            Assert.True(H.Processar(() => H.Achar("Dados atualizados com sucesso!") != null));
            var pagina = (HomePage)H.Pagina;
            ((ISimpleAudioPlayer)Membro(pagina, "AudioBeep")).Load(new MemoryStream(new[] { BEEP }));
            ((ISimpleAudioPlayer)Membro(pagina, "AudioFail")).Load(new MemoryStream(new[] { FAIL }));
            // TocarItem counts from 1, so this opens the first inventory in the list.
            if (inventario) H.TocarItem(1);
            return pagina;
        }

        // A read is handled until the app's own 500 ms pause clears IsScanning.
        static void Ler(HomePage p, string codigo)
        {
            H.Ler(codigo);
            // The longer limit covers the app's pause after each read; without it the next read
            // would be dropped.
            Assert.True(H.Processar(() => !(bool)Membro(p, "IsScanning"), 3000));
        }

        static List<MercadoriaInventario> Linhas(Aparelho a)
        {
            using var db = new SQLiteConnection(a.Banco);
            // Ordering by IdSequencia makes index 0 the first line counted, which the assertions
            // index into.
            return db.Table<MercadoriaInventario>().OrderBy(l => l.IdSequencia).ToList();
        }

        /// <summary>
        /// Gives the first byte of the last stream played, or null when nothing has played yet.
        /// </summary>
        static byte? UltimoSom() => CrossSimpleAudioPlayer.Tocados.LastOrDefault()?.FirstOrDefault();
        static string Texto(string nome) => ((Label)H.Achar(nome)).Text;
        /// <summary>
        /// Fails unless the top popup is of type T, and returns it already cast.
        /// </summary>
        static T Popup<T>() where T : Page => Assert.IsType<T>(H.Popups.Last());

        [Fact]
        public void LeitorModoRapido_SomaUmNaLinhaBipaVibraEAvisa_DescartaRepetidaEDesconhecido()
        {
            using var a = new Aparelho();
            var p = Abrir(a);
            // Baseline, because the vibration count keeps growing across the whole run.
            var vibracoes = Vibration.Vibracoes;

            Ler(p, ARROZ);
            // Fast mode adds 1 per read: two ARROZ reads give one line with Qtd 2 and sequence 1,
            // and FEIJAO starts sequence 2.
            Ler(p, ARROZ);
            Ler(p, FEIJAO);
            Assert.Equal(BEEP, UltimoSom());
            // Every handled read vibrates, so three reads give baseline + 3.
            Assert.Equal(vibracoes + 3, Vibration.Vibracoes);
            Assert.Equal("Feijão carioca 1kg", Texto("LblSnackBar"));
            // The snackbar shows the last product and its line quantity with three decimals and a
            // comma.
            Assert.Equal("Qtd: 1,000", Texto("LblAuxiliarSnackBar"));
            Assert.Equal(new[] { ("Arroz agulhinha tipo 1 5kg", 2m, 1), ("Feijão carioca 1kg", 1m, 2) }, Linhas(a).Select(l => (l.Descricao, l.Qtd, l.IdSequencia)));
            Assert.Contains("Arroz agulhinha tipo 1 5kg | Quantidade: 2", H.Descrever());

            // A second read while the first is handled is dropped.
            Com.Datalogic.Decode.BarcodeManager.Ler(FEIJAO);
            // Only one of the two back-to-back reads is counted, so FEIJAO goes from 1 to 2.
            Com.Datalogic.Decode.BarcodeManager.Ler(FEIJAO);
            Assert.True(H.Processar(() => !(bool)Membro(p, "IsScanning"), 3000));
            Assert.Equal(2m, Linhas(a)[1].Qtd);

            // An unknown barcode plays the fail sound and adds no line. Vibrations reach baseline
            // + 5: 3 earlier, 1 for the counted FEIJAO read and 1 here; the dropped read did not
            // vibrate.
            Ler(p, "7890000000000");
            Assert.Equal(FAIL, UltimoSom());
            Assert.Equal(vibracoes + 5, Vibration.Vibracoes);
            Assert.Equal(2, Linhas(a).Count);
        }

        [Fact]
        public void LeitorSemModoRapido_AbreLancamentoEmUm_SomaAoConfirmarEVoltarNaoGrava()
        {
            using var a = new Aparelho();
            var p = Abrir(a, modoRapido: "F");

            H.Ler(CAFE);
            Popup<InventarioLancamentoPopup>();
            // The popup starts at 1 and shows the seeded stock and price. The price edit button
            // stays hidden because editarPreco is "F".
            Assert.Equal("1", Texto("etrQuantidade"));
            Assert.Equal("Estoque: 22,000", Texto("lblEstoque"));
            Assert.Equal("R$18,75", Texto("lblPreco"));
            Assert.False(((View)H.Achar("BtnEditarPreco")).IsVisible);
            H.Ler(CAFE);   // dropped: a popup is open
            Assert.Single(H.Popups);
            // When adding, minus does not go below 1.
            H.Tocar("-");
            Assert.Equal("1", Texto("etrQuantidade"));
            H.Tocar("+");
            H.Tocar("+");
            // 1 + 2 taps of "+" gives 3 on a new line.
            H.Tocar("Confirmar");
            Assert.Empty(H.Popups);
            Assert.Equal(3m, Linhas(a).Single().Qtd);
            Assert.Contains("Café torrado e moído 500g | Quantidade: 3", H.Descrever());

            Assert.True(H.Processar(() => !(bool)Membro(p, "IsScanning"), 3000));
            H.Ler(CAFE);
            // A second read of the same product shows what is already counted; confirming 1 brings
            // the same line to 4.
            Assert.Equal("Quantidade contada: 3", Texto("lblQtdContada"));
            H.Tocar("Confirmar");
            Assert.True(H.Processar(() => !(bool)Membro(p, "IsScanning"), 3000));
            H.Ler(CAFE);
            // Going back discards the third read, so the line stays at 4 with sequence 1.
            H.Tocar("Voltar");
            Assert.Empty(H.Popups);
            Assert.Equal((4m, 1), Linhas(a).Select(l => (l.Qtd, l.IdSequencia)).Single());
        }

        [Fact]
        public void Camera_ContaOCodigoLido_FecharSemLeituraNaoMudaNada()
        {
            using var a = new Aparelho();
            Abrir(a);

            H.Tocar("BtnScannerInventario");
            var camera = (ZXing.Net.Mobile.Forms.ZXingScannerView)H.Achar("scanView");
            // A camera read in fast mode is counted at once, with no popup.
            Assert.True(camera.RaiseScanResult(new ZXing.Result(AZEITE, null, null, ZXing.BarcodeFormat.EAN_13)));
            H.Processar();
            Assert.Empty(H.Popups);
            Assert.Equal(BEEP, UltimoSom());
            Assert.Equal(("Azeite extra virgem português 500ml", 1m), Linhas(a).Select(l => (l.Descricao, l.Qtd)).Single());

            var tocados = CrossSimpleAudioPlayer.Tocados.Count;
            H.Tocar("BtnScannerInventario");
            Popup<ScannerPage>();
            H.Tocar("BtnFechar");
            Assert.Empty(H.Popups);
            // Closing the camera without a read plays no sound and adds nothing.
            Assert.Equal(tocados, CrossSimpleAudioPlayer.Tocados.Count);
            Assert.Single(Linhas(a));

            H.Tocar("BtnScannerInventario");
            ((ZXing.Net.Mobile.Forms.ZXingScannerView)H.Achar("scanView")).RaiseScanResult(new ZXing.Result("123", null, null, ZXing.BarcodeFormat.CODE_128));
            H.Processar();
            Assert.Equal(FAIL, UltimoSom());
            Assert.Single(Linhas(a));
        }

        [Fact]
        public void Pesquisa_FiltraMarcaOSelecionadoEConfirmaSomandoUm()
        {
            using var a = new Aparelho();
            Abrir(a);
            H.Tocar("BtnPesquisarInventario");
            // A null ItemsSource is treated as an empty list.
            string[] Itens() => ((IEnumerable<MercadoriaModel>)((ItemsView)H.Achar("LtvMercadoria")).ItemsSource ?? new MercadoriaModel[0]).Select(m => m.Descricao).ToArray();

            H.Digitar("EtrPesquisa", "cafe");
            // The unaccented term finds nothing, so the search keeps accents; the empty state is
            // shown and confirming is hidden.
            Assert.Empty(Itens());
            Assert.True(((View)H.Achar("StkEmptyPesquisa")).IsVisible);
            Assert.False(((View)H.Achar("BtnConfirmarPesquisa")).IsVisible);
            H.Digitar("EtrPesquisa", "CAFÉ");
            // Upper case still matches, so case is ignored.
            Assert.Equal(new[] { "Café torrado e moído 500g" }, Itens());
            H.Digitar("EtrPesquisa", "021");   // a number is the variation code
            Assert.Equal(new[] { "Feijão carioca 1kg" }, Itens());
            H.Digitar("EtrPesquisa", "78910000000");   // too long for a code: barcode text
            // The prefix shared by all four seeded barcodes matches all four.
            Assert.Equal(4, Itens().Length);
            H.Digitar("EtrPesquisa", AZEITE);

            H.TocarItem(1);
            var escolhida = (MercadoriaModel)((SelectableItemsView)H.Achar("LtvMercadoria")).SelectedItem;
            Assert.Equal("Azeite extra virgem português 500ml", escolhida?.Descricao);
            // The selected item takes its background and text colors from the SecondaryColor and
            // SecondaryTextColor resources.
            Assert.Equal((System.Drawing.Color)(Color)Xamarin.Forms.Application.Current.Resources["SecondaryColor"], escolhida.CorFundo);
            Assert.Equal((System.Drawing.Color)(Color)Xamarin.Forms.Application.Current.Resources["SecondaryTextColor"], escolhida.CorTexto);

            H.Tocar("BtnConfirmarPesquisa");
            // Confirming hides the search and, in fast mode, counts 1 on a new line.
            Assert.False(((View)H.Achar("GrdPesquisa")).IsVisible);
            Assert.Equal(("Azeite extra virgem português 500ml", 1m, 1), Linhas(a).Select(l => (l.Descricao, l.Qtd, l.IdSequencia)).Single());
        }

        [Fact]
        public void Pesquisa_SemModoRapidoAbreLancamento_TecladoVirgulaUnicaApagarEValorInvalido()
        {
            using var a = new Aparelho();
            Abrir(a, modoRapido: "F");
            H.Tocar("BtnPesquisarInventario");
            H.Digitar("EtrPesquisa", "feijão");
            H.TocarItem(1);
            H.Tocar("BtnConfirmarPesquisa");
            Popup<InventarioLancamentoPopup>();

            H.Tocar("etrQuantidade");
            var teclado = Popup<TecladoPopup>();
            // The second comma is ignored, so "2,,5" becomes "2,5".
            foreach (var tecla in new[] { "2", ",", ",", "5" }) H.Tocar(tecla);
            Assert.Equal("2,5", Texto("etrQtd"));
            // The erase key is the only ImageButton beside the comma key; it removes the 5, and 7
            // then gives "2,7".
            H.Tocar(H.Achar("BtnVirgula").Parent.LogicalChildren.OfType<ImageButton>().Single());   // erase
            H.Tocar("7");
            H.Tocar("Confirmar");
            Assert.Equal("2,7", Texto("etrQuantidade"));

            H.Tocar("etrQuantidade");   // 0 is refused when adding
            H.Tocar("Confirmar");
            Assert.Equal("2,7", Texto("etrQuantidade"));

            H.Tocar("etrQuantidade");   // too many digits: the keypad stays open
            var nove = (IButtonController)H.Achar("9");
            // Thirty nines go past the digit limit, so Confirmar leaves the keypad open (Finished
            // stays false).
            for (var i = 0; i < 30; i++) nove.SendClicked();
            H.Tocar("Confirmar");
            Assert.False(Popup<TecladoPopup>().Finished);
            H.Voltar();   // closes the keypad only
            Assert.IsType<InventarioLancamentoPopup>(H.Popups.Single());
            Assert.Equal("2,7", Texto("etrQuantidade"));

            // The value kept in the popup, 2,7, is what gets stored.
            H.Tocar("Confirmar");
            Assert.Empty(H.Popups);
            Assert.Equal(("Feijão carioca 1kg", 2.7m), Linhas(a).Select(l => (l.Descricao, l.Qtd)).Single());
            Assert.False(((View)H.Achar("GrdPesquisa")).IsVisible);
        }

        [Fact]
        public void EditarLinha_DefineAQuantidade_ZeroMarcaExcluidaEMantemALinha_EnviadaRecusa()
        {
            using var a = new Aparelho();
            var p = Abrir(a);
            Ler(p, ARROZ);
            Ler(p, FEIJAO);
            // FindIndex is 0-based and TocarItem 1-based, hence + 1; a missing description taps
            // item 0.
            void TocarLinha(string descricao) => H.TocarItem(((IEnumerable<MercadoriaInventario>)((ListView)H.Achar("listMercadorias")).ItemsSource).ToList().FindIndex(l => l.Descricao == descricao) + 1);

            TocarLinha("Feijão carioca 1kg");
            H.Tocar("+");
            H.Tocar("+");
            H.Tocar("Confirmar");
            Assert.Equal(3m, Linhas(a)[1].Qtd);   // replaces, does not add

            TocarLinha("Arroz agulhinha tipo 1 5kg");
            // When editing, minus can reach 0, and the confirm button turns into "Excluir".
            H.Tocar("-");
            Assert.Equal("0", Texto("etrQuantidade"));
            Assert.Equal("Excluir", ((Button)H.Achar("BtnConfirmar")).Text);
            H.Tocar("Excluir");
            var arroz = Linhas(a)[0];
            // Deleting keeps the row with FlagExcluido set, not sent, and hides it from the list.
            Assert.True(arroz.FlagExcluido);
            Assert.False(arroz.FlagEnviado);
            Assert.DoesNotContain("Arroz", H.Descrever());

            Ler(p, ARROZ);   // a new line, numbered after the lines kept
            Assert.Equal(new[] { (1, true), (2, false), (3, false) }, Linhas(a).Select(l => (l.IdSequencia, l.FlagExcluido)));

            using (var db = new SQLiteConnection(a.Banco)) db.Execute("UPDATE mercadoria_inventario SET FlagEnviado = 1 WHERE IdSequencia = 2");
            H.Tocar("BtnVoltarInventario");
            H.TocarItem(1);
            TocarLinha("Feijão carioca 1kg");
            Popup<DisplayAlertPage>();
            Assert.NotNull(H.Achar("A mercadoria selecionada está sincronizada."));
        }

        [Fact]
        public void AlterarPreco_PostaNoServidorEGuardaONovoPreco_EstoqueOculto()
        {
            using var a = new Aparelho();
            // Price editing is on and stock viewing off, with the edit popup instead of fast mode.
            Abrir(a, modoRapido: "F", editarPreco: "T", estoque: "F");
            H.Ler(ARROZ);
            Assert.False(((View)H.Achar("lblEstoque")).IsVisible);

            H.Tocar("BtnEditarPreco");
            // The keypad entry "30,5" becomes the new price once "Alterar" is confirmed.
            foreach (var tecla in new[] { "3", "0", ",", "5" }) H.Tocar(tecla);
            H.Tocar("Confirmar");
            H.Tocar("Alterar");
            Assert.True(H.Processar(() => H.Achar("Preço alterado!") != null));
            H.Tocar("Ok");

            Assert.Equal("R$30,50", Texto("lblPreco"));
            // The new price is stored both on the server and in the local goods table.
            Assert.Equal(30.5m, a.Servidor.Dados.Mercadorias.First(m => m.CodigoBarras == ARROZ).ValPreco);
            using var db = new SQLiteConnection(a.Banco);
            Assert.Equal(30.5m, db.Table<MercadoriaModel>().ToList().First(m => m.CodigoBarras == ARROZ).ValPreco);

            // Type 2 with an API code the server refuses (neither OK nor FALHA): the failure is shown.
            db.Execute("UPDATE config_sistema SET TipoIntegracao = 2");
            // A company whose API code the server does not know makes the type-2 price post fail.
            db.CreateTable<EmpresaModel>();
            db.Insert(new EmpresaModel { IdEmpresa = 1, CodigoApi = "OUTRO" });
            H.Tocar("BtnEditarPreco");
            H.Tocar("3");
            H.Tocar("Confirmar");
            H.Tocar("Alterar");
            Assert.True(H.Processar(() => H.Achar("Falha ao alterar preço!") != null), H.Descrever());
            H.Tocar("Ok");
            // After the failure the edit popup stays open and the price shown is unchanged.
            Assert.IsType<InventarioLancamentoPopup>(H.Popups.Single());
            Assert.Equal("R$30,50", Texto("lblPreco"));
        }

        [Fact]
        public void Leitor_NaAuditoriaAbreAPesquisaComOsDigitos_ComPopupAbertoPreencheABusca()
        {
            using var a = new Aparelho();
            Abrir(a, inventario: false);
            H.Tocar("FrmAuditoria");

            // In the audit view a read opens the search with only the digits, so "789-1000000038"
            // becomes the CAFE barcode.
            H.Ler("789-1000000038");
            Assert.True(((View)H.Achar("GrdPesquisa")).IsVisible);
            Assert.Equal(CAFE, ((Entry)H.Achar("EtrPesquisa")).Text);

            H.TocarItem(1);
            H.Tocar("BtnConfirmarPesquisa");
            Assert.NotEmpty(H.Popups);
            // With a popup open, the read text goes into the search entry as read, dash included.
            H.Ler("abc-123");
            Assert.Equal("abc-123", ((Entry)H.Achar("EtrPesquisa")).Text);
            H.Voltar();
        }

        [Theory]
        [InlineData("", ARROZ, 1)]
        [InlineData("", "789100000001", 0)]
        [InlineData("T", "789100000001", 1)]
        [InlineData("T", "78910000000", 0)]
        public void GetByCodigoBarras_ComDigitoVerificadorConfereTambemSemOUltimoDigito(string flag, string codigo, int achados)
        {
            using var a = new Aparelho();
            // Launching without settings still creates the local tables that the inserts below
            // use.
            a.Lancar();
            using (var db = new SQLiteConnection(a.Banco))
            {
                // The same goods exist under companies 1 and 2; the lookup is for company 1, so at
                // most one row is found.
                db.Insert(new MercadoriaModel { IdEmpresa = 1, IdMercadoria = 1, IdMercadoriaVariacao = 11, CodigoBarras = ARROZ });
                db.Insert(new MercadoriaModel { IdEmpresa = 2, IdMercadoria = 1, IdMercadoriaVariacao = 11, CodigoBarras = ARROZ });
            }
            // Without the flag only the full code matches. With "T", a code missing its last digit
            // also matches, but one missing two digits does not.
            Assert.Equal(achados, MercadoriaModel.GetByCodigoBarras(1, flag, codigo).Count());
        }
    }
}
