/*
 * Drives the settings page and the login screen through the Hospedeiro harness. Each test starts a
 * fresh, disposable Aparelho whose local SQLite file and HTTP server are inspected after the UI
 * steps. Helpers wrap the recurring steps: opening settings from the first page, waiting for an
 * alert popup and then reading and closing it, answering an entry popup, filling the five type-1
 * fields, and running one query on a short-lived connection to the device database. Saves and
 * downloads finish asynchronously, so popups and stored values are awaited with
 * Hospedeiro.Processar before they are inspected.
 */
using System;
using System.IO;
using System.Linq;
using ElreTo.Models;
using ElreTo.Pages.Comum;
using ElreTo.Pages.Config;
using ElreTo.Pages.Home;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ElreTo.Tests
{
    /// <summary>
    /// The settings page (integration types 1 and 2, the options menu) and the login, run from the first page.
    /// </summary>
    public class ConfigLoginTests
    {
        // The support password of the day, built as the page builds it.
        static string SenhaSuporte => $"<SENHA_SUPORTE>.{DateTime.Now.Date.ToString("yydd")}";
        /// <summary>
        /// The database password has a fixed prefix and the same "yydd" suffix as SenhaSuporte:
        /// two-digit year, then two-digit day of month. Both values therefore change daily, and
        /// they are rebuilt on each access rather than cached.
        /// </summary>
        static string SenhaBanco => "NTPDV." + DateTime.Now.Date.ToString("yydd");

        /// <summary>
        /// Only the local server's port is kept, so the text matches what the app stores as Host.
        /// For example, a server URL on port 5000 gives "localhost:5000".
        /// </summary>
        static string Host(Aparelho aparelho) => "localhost:" + new Uri(aparelho.Servidor.Url).Port;

        static Aparelho AbrirConfig()
        {
            // Lancar returns the device, so creation and launch chain in one expression; the
            // settings button must be on the first page shown.
            var aparelho = new Aparelho().Lancar();
            Hospedeiro.Tocar("BtnConfiguracoes");
            Assert.IsType<ConfigPage>(Hospedeiro.Pagina);
            return aparelho;
        }

        /// <summary>Waits for the message popup, gives its text and closes it.</summary>
        static string Alerta()
        {
            // Polls until the top popup is an alert. The harness description is the failure
            // message, so a timeout shows what was on screen.
            Assert.True(Hospedeiro.Processar(() => Hospedeiro.Popups.LastOrDefault() is DisplayAlertPage), Hospedeiro.Descrever());
            var texto = Hospedeiro.Descrever();
            // The description can still contain earlier pages and popups. Cutting at the last
            // alert header keeps only the newest alert, which callers search with Assert.Contains.
            texto = texto.Substring(texto.LastIndexOf("-- popup DisplayAlertPage"));
            // Closing the alert here is what lets callers assert right afterwards that
            // Hospedeiro.Popups is empty.
            Hospedeiro.Tocar("BtnOk");
            return texto;
        }

        /// <summary>Answers the entry popup (support password, e-mail).</summary>
        static void Responder(string texto)
        {
            // Same wait as Alerta, but for the entry popup that asks for the support password, an
            // e-mail or the database password.
            Assert.True(Hospedeiro.Processar(() => Hospedeiro.Popups.LastOrDefault() is EntryPage), Hospedeiro.Descrever());
            Hospedeiro.Digitar("entry", texto);
            Hospedeiro.Tocar("Confirmar");
        }

        /// <summary>
        /// All five fields are filled so that a test clearing a single field gets only that field's
        /// message. The default "pw" is the database password Tipo1 later expects to find stored.
        /// </summary>
        static void PreencherCymeria(string host, string senhaDb = "pw")
        {
            Hospedeiro.Digitar("etrIP", host);
            Hospedeiro.Digitar("etrIPDB", "dbhost");
            Hospedeiro.Digitar("etrNomeDB", "estoque");
            Hospedeiro.Digitar("etrUsuarioDB", "sa");
            Hospedeiro.Digitar("etrSenhaDB", senhaDb);
        }

        static T Ler<T>(Aparelho aparelho, Func<SQLiteConnection, T> consulta)
        {
            // A new connection per query, disposed at once, reads what the app has written and
            // does not hold the file between UI steps.
            using var db = new SQLiteConnection(aparelho.Banco);
            return consulta(db);
        }

        /// <summary>
        /// The cast throws if the named view is not an Entry; a null Text is passed through, which
        /// one test maps to "".
        /// </summary>
        static string Texto(string nome) => ((Entry)Hospedeiro.Achar(nome)).Text;

        static void Opcao(int n)
        {
            // Items are picked from 1; in these tests 1 opens the log, 2 shares it, 3 shares the
            // database and 4 imports one.
            Hospedeiro.Tocar("TbiOpcoes");
            // Checked without Processar, so the options menu has to be on the stack right after
            // the tap.
            Assert.True(Hospedeiro.Popups.LastOrDefault() is OpcoesPage, Hospedeiro.Descrever());
            Hospedeiro.TocarItem(n);
        }

        [Fact]
        public void Tipo1_TestaSalvaComSenhaDoDiaEBaixaEmpresas()
        {
            using var aparelho = AbrirConfig();
            PreencherCymeria(Host(aparelho));
            Hospedeiro.Tocar("Testar");
            // The test call reaches the local server at the typed host and reports success without
            // saving anything.
            Assert.Contains("Conectado com sucesso!", Alerta());

            Hospedeiro.Tocar("Salvar");
            Responder("errada");
            Assert.Contains("Senha incorreta!", Alerta());
            // Row 1 already exists with an empty Host, so a refused password leaves the stored
            // settings untouched.
            Assert.Equal("", Ler(aparelho, db => db.Find<ConfigSistemaModel>(1).Host));

            Hospedeiro.Tocar("Salvar");
            Responder(SenhaSuporte);
            Assert.Contains("Configurações salvas!", Alerta());
            // The company download continues after the success alert, so the test polls until
            // IdEmpresa becomes 1 before reading the row.
            Assert.True(Hospedeiro.Processar(() => Ler(aparelho, db => db.Find<ConfigSistemaModel>(1).IdEmpresa) == 1));
            var config = Ler(aparelho, db => db.Find<ConfigSistemaModel>(1));
            Assert.Equal((1, Host(aparelho), "dbhost", "estoque", "sa", "pw"), (config.TipoIntegracao, config.Host, config.HostDB, config.NomeDB, config.Usuario, config.Senha));
            // Companies are stored in the order the server seed lists them.
            Assert.Equal(new[] { "Mercado Bom Preço", "Casa Ferreira" }, Ler(aparelho, db => db.Table<EmpresaModel>().ToList()).Select(e => e.Fantasia));
            // A final drain of pending work would surface any late popup before the emptiness
            // check.
            Hospedeiro.Processar();
            Assert.True(!Hospedeiro.Popups.Any(), Hospedeiro.Descrever());
        }

        [Fact]
        public void Tipo1_QrCodeDaCameraPreencheESalva()
        {
            using var aparelho = AbrirConfig();
            Hospedeiro.Tocar("BtnQrCodeCymeria");
            // The scanner view appears asynchronously after the tap, so the test waits for it
            // before raising a result.
            Assert.True(Hospedeiro.Processar(() => Hospedeiro.Achar("scanView") != null));
            var camera = (ZXing.Net.Mobile.Forms.ZXingScannerView)Hospedeiro.Achar("scanView");
            // The QR text is a semicolon-separated key=value list. A handled scan goes straight to
            // the support password prompt, without tapping Salvar.
            Assert.True(camera.RaiseScanResult(new ZXing.Result($"host={Host(aparelho)};hostdb=db2;nomedb=base2;usuario=adm;senha=s3", null, null, ZXing.BarcodeFormat.QR_CODE)));
            Responder(SenhaSuporte);
            Assert.Contains("Configurações salvas!", Alerta());
            // The scanned values are also copied into the form fields, not only into the database.
            Assert.Equal("db2", Texto("etrIPDB"));
            var config = Ler(aparelho, db => db.Find<ConfigSistemaModel>(1));
            Assert.Equal((Host(aparelho), "base2", "adm", "s3"), (config.Host, config.NomeDB, config.Usuario, config.Senha));
            Assert.True(Hospedeiro.Processar(() => !Hospedeiro.Popups.Any()));
        }

        [Theory]
        [InlineData("etrIP", "Informe o IP ou Host e tente")]
        [InlineData("etrIPDB", "Informe o IP ou Host do banco de dados")]
        [InlineData("etrNomeDB", "Informe o nome do banco")]
        [InlineData("etrUsuarioDB", "Informe o usuário do banco")]
        [InlineData("etrSenhaDB", "Informe a senha do banco")]
        public void Tipo1_CampoVazioParaOSalvarComSuaMensagem(string campo, string mensagem)
        {
            using var aparelho = AbrirConfig();
            PreencherCymeria(Host(aparelho));
            // Each case clears one field. Validation runs before any password prompt, so only the
            // alert appears and nothing is left open.
            Hospedeiro.Digitar(campo, "");
            Hospedeiro.Tocar("Salvar");
            var texto = Alerta();
            // The alert joins a common failure header with the message for the empty field.
            Assert.Contains("Falha ao realizar configuração!", texto);
            Assert.Contains(mensagem, texto);
            Assert.Empty(Hospedeiro.Popups);
        }

        [Fact]
        public void Tipo1_TesteSemServidorMostraFalha()
        {
            using var aparelho = AbrirConfig();
            // A host that answers, but not with the web service's JSON (404 here).
            PreencherCymeria(Host(aparelho) + "/nada");
            Hospedeiro.Tocar("Testar");
            Assert.Contains("Não foi possível conectar!", Alerta());

            // Second case: the host is correct but the server is stopped. Both a wrong answer and
            // no answer give the same message.
            PreencherCymeria(Host(aparelho));
            aparelho.Servidor.Parar();
            Hospedeiro.Tocar("Testar");
            Assert.Contains("Não foi possível conectar!", Alerta());
        }

        [Fact]
        public void Tipo2_BaixaPorCodigoSalvaEmpresaELicencaECopiaSerie()
        {
            using var aparelho = AbrirConfig();
            // Selecting "API ERP" switches to integration type 2 and reveals StkMeuErp.
            Hospedeiro.Tocar("API ERP");
            Assert.True(Hospedeiro.Achar("StkMeuErp") is VisualElement { IsVisible: true });
            Hospedeiro.Tocar("Salvar Empresa");
            // With no code typed, saving is refused before the support password is asked.
            Assert.Contains("Código API inválido!", Alerta());

            Hospedeiro.Digitar("etrCodigoAPI", "BP-7F3A-2C91");
            Hospedeiro.Tocar("BtnBaixarCodigoAPI");
            // The download fills the form asynchronously, and no popup opens on success.
            Assert.True(Hospedeiro.Processar(() => Texto("etrFantasia") == "Mercado Bom Preço"));
            Assert.Equal("11222333000181", Texto("etrCnpjCpf"));
            Assert.Empty(Hospedeiro.Popups);
            // The license row is written at download time, before the company is saved.
            Assert.Equal(1, Ler(aparelho, db => db.Table<LicencaModel>().Single().TipoLicenca));

            Hospedeiro.Tocar("Salvar Empresa");
            Responder(SenhaSuporte);
            Assert.Contains("Empresa salva!", Alerta());
            var empresa = Ler(aparelho, db => db.Table<EmpresaModel>().Single());
            // The saved company keeps the organization and company ids from the download and the
            // typed API code.
            Assert.Equal((10, 1, "BP-7F3A-2C91", "Bom Preço Comércio de Alimentos Ltda"), (empresa.IdOrganizacao, empresa.IdEmpresa, empresa.CodigoApi, empresa.RazaoSocial));
            var config = Ler(aparelho, db => db.Find<ConfigSistemaModel>(1));
            // Saving the company sets the integration type to 2 and links company 1 in settings
            // row 1.
            Assert.Equal((2, 1), (config.TipoIntegracao, config.IdEmpresa));

            Hospedeiro.Tocar("Copiar");
            // Copying puts the serial number shown in the form on the clipboard and records the
            // snackbar text in SnackBarExtensions.Exibidas.
            Assert.StartsWith("NSTK", Clipboard.Texto);
            Assert.Equal(Texto("etrNumeroSerie"), Clipboard.Texto);
            Assert.Equal("Número de série copiado com sucesso!", Xamarin.CommunityToolkit.Extensions.SnackBarExtensions.Exibidas.Last());
        }

        [Fact]
        public void Tipo2_BaixaPorCnpjEEmailGeraLicenca()
        {
            using var aparelho = AbrirConfig();
            Hospedeiro.Tocar("API ERP");
            Hospedeiro.Digitar("etrCnpjCpf", "44555666000181");
            Hospedeiro.Tocar("Baixar CNPJ");
            // Downloading by CNPJ asks for an e-mail first; the API code field is then filled from
            // the server.
            Responder("gerencia@casaferreira.com.br");
            Assert.True(Hospedeiro.Processar(() => Texto("etrCodigoAPI") == "CF-11D0-88AE"));
            Assert.Equal("Casa Ferreira", Texto("etrFantasia"));
            var licenca = Ler(aparelho, db => db.Table<LicencaModel>().Single());
            // The license keeps the CNPJ, uses the downloaded API code as its key, and has the
            // same serial number the form shows.
            Assert.Equal(("44555666000181", "CF-11D0-88AE", Texto("etrNumeroSerie")), (licenca.Cnpj, licenca.Chave, licenca.NumeroSerie));
        }

        [Theory]
        [InlineData("", null, "Informe o CNPJ/CPF!")]
        [InlineData("1234567890", null, "O CNPJ/CPF informado não é válido")]
        [InlineData("11111111112", null, "CPF inválido!")]
        [InlineData("11222333000182", null, "O CNPJ informado não é válido")]
        [InlineData("11222333000181", "sem-arroba", "E-mail inválido!")]
        [InlineData("52998224725", "a@b.com", "CNPJ/CPF não cadastrado!")]
        [InlineData("11222333000181", "outro@b.com", "Não foi possível validar!")]
        public void Tipo2_CnpjCpfEEmailInvalidosOuRecusados(string cnpjCpf, string email, string mensagem)
        {
            using var aparelho = AbrirConfig();
            Hospedeiro.Tocar("API ERP");
            Hospedeiro.Digitar("etrCnpjCpf", cnpjCpf);
            Hospedeiro.Tocar("Baixar CNPJ");
            // A null e-mail marks the cases where validation fails before the e-mail prompt
            // appears.
            if (email != null) Responder(email);
            Assert.Contains(mensagem, Alerta());
            Assert.Empty(Hospedeiro.Popups);
            // The name field may still be null here, so null and "" both count as not filled.
            Assert.Equal("", Texto("etrFantasia") ?? "");
        }

        [Theory]
        [InlineData(false, "Falha na autenticação!")]
        [InlineData(true, "Falha ao recuperar código da API!")]
        public void Tipo2_CodigoRecusadoOuServidorForaMostraMensagem(bool servidorParado, string mensagem)
        {
            using var aparelho = AbrirConfig();
            Hospedeiro.Tocar("API ERP");
            // A refused code and a stopped server give different messages. In both cases no
            // license row is stored.
            if (servidorParado) aparelho.Servidor.Parar();
            Hospedeiro.Digitar("etrCodigoAPI", "XX-0000");
            Hospedeiro.Tocar("BtnBaixarCodigoAPI");
            Assert.Contains(mensagem, Alerta());
            Assert.Empty(Hospedeiro.Popups);
            Assert.Empty(Ler(aparelho, db => db.Table<LicencaModel>().ToList()));
        }

        [Fact]
        public void Opcoes_VerLogCompartilharLogEBancoEImpressora()
        {
            using var aparelho = AbrirConfig();
            Opcao(1);
            Assert.IsType<LogPage>(Hospedeiro.Pagina);
            Hospedeiro.Voltar();

            Opcao(2);
            // The shared log file already holds the entry written when ConfigPage opened.
            Assert.Contains("Abertura da página ConfigPage", File.ReadAllText(Share.Compartilhados.Last()));

            var compartilhados = Share.Compartilhados.Count;
            Opcao(3);
            Responder("NTPDV.0000");
            Assert.Contains("Senha incorreta!", Alerta());
            // A wrong database password shares nothing, so the count of shared files does not
            // change.
            Assert.Equal(compartilhados, Share.Compartilhados.Count);
            Opcao(3);
            Responder(SenhaBanco);
            // The correct password shares the device database file by its path.
            Assert.Equal(aparelho.Banco, Share.Compartilhados.Last());

            Hospedeiro.Tocar("BtnImpressora");
            // The printer button opens ConfigImpressaoPage directly, with no prompt.
            Assert.IsType<ConfigImpressaoPage>(Hospedeiro.Pagina);
            Assert.Empty(Hospedeiro.Popups);
        }

        [Fact]
        public void Opcoes_ImportaBancoSoEmAparelhoNaoConfigurado()
        {
            using var aparelho = AbrirConfig();
            // The file to import is an SQLite database with only a settings row 1, built in the
            // device folder.
            var arquivo = Path.Combine(aparelho.Pasta, "copia.db");
            using (var db = new SQLiteConnection(arquivo))
            {
                db.CreateTable<ConfigSistemaModel>();
                db.Insert(new ConfigSistemaModel { Id = 1, Host = "localhost:9", NomeDB = "importado" });
            }
            // FilePicker.Arquivo is static and decides what the picker returns, so it is cleared
            // in finally to keep it from leaking into other tests.
            FilePicker.Arquivo = arquivo;
            try
            {
                Opcao(4);
                Responder(SenhaBanco);
                // The import loads the copied settings into both the form and the device database.
                Assert.Equal("localhost:9", Texto("etrIP"));
                Assert.Equal("importado", Ler(aparelho, db => db.Find<ConfigSistemaModel>(1).NomeDB));

                Opcao(4);
                // Once the first import has run, the same option is refused.
                Assert.Contains("Não é possível importar com dispositivo já configurado", Alerta());
            }
            finally
            {
                FilePicker.Arquivo = null;
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void Login_GuardaUsuarioEAbreHome(int tipoIntegracao)
        {
            using var aparelho = new Aparelho();
            using (var db = new SQLiteConnection(aparelho.Banco))
            {
                db.CreateTable<ConfigSistemaModel>();
                // Settings are written before launch so the login page reads them. Type 1 gets the
                // local host; type 2 leaves Host blank and has a company with an API code.
                db.Insert(new ConfigSistemaModel { Id = 1, TipoIntegracao = tipoIntegracao, Host = tipoIntegracao == 1 ? Host(aparelho) : "", IdEmpresa = 1 });
                db.CreateTable<EmpresaModel>();
                db.Insert(new EmpresaModel { IdOrganizacao = 10, IdEmpresa = 1, CodigoApi = "BP-7F3A-2C91" });
            }
            aparelho.Lancar();
            Hospedeiro.Digitar("etrUsuario", "joao");
            Hospedeiro.Digitar("etrSenha", "1234");
            Hospedeiro.Tocar("Entrar");
            Assert.True(Hospedeiro.Processar(() => Hospedeiro.Pagina is HomePage));
            var config = Ler(aparelho, db => db.Find<ConfigSistemaModel>(1));
            // A successful login stores the user id returned (1) and the typed user name as the
            // last user.
            Assert.Equal((1, "joao"), (config.IdUsuario, config.UltimoUsuario));
            Hospedeiro.Processar();
            Assert.True(!Hospedeiro.Popups.Any(), Hospedeiro.Descrever());
        }

        [Fact]
        public void Login_CamposVaziosSenhaErradaEServidorFora()
        {
            // A fresh device has no configured host, so after the empty-field checks (user first,
            // then password) the login fails to communicate.
            using var aparelho = new Aparelho().Lancar();
            Hospedeiro.Tocar("Entrar");
            Assert.Contains("Informe o usuário", Alerta());
            Hospedeiro.Digitar("etrUsuario", "joao");
            Hospedeiro.Tocar("Entrar");
            Assert.Contains("Informe a senha", Alerta());

            Hospedeiro.Digitar("etrSenha", "1234");
            Hospedeiro.Tocar("Entrar");
            var texto = Alerta();
            Assert.Contains("Falha ao realizar login!", texto);
            Assert.Contains("Falha de comunicação com o servidor!", texto);

            using (var db = new SQLiteConnection(aparelho.Banco))
                db.Execute("update config_sistema set Host = ?, IdEmpresa = 1 where Id = 1", Host(aparelho));
            Hospedeiro.Digitar("etrSenha", "errada");
            Hospedeiro.Tocar("Entrar");
            texto = Alerta();
            Assert.Contains("Falha ao realizar login!", texto);
            Assert.Contains("Usuário ou senha inválidos", texto);
            Assert.IsType<Pages.Login.LoginPage>(Hospedeiro.Pagina);
            // A failed login leaves the page open and IdUsuario at 0.
            Assert.Equal(0, Ler(aparelho, db => db.Find<ConfigSistemaModel>(1).IdUsuario));
        }
    }
}
