/*
 * These tests cover the log page, the settings and home options popups, and the Android head, each
 * on a simulated device. Iniciar seeds settings row 1 and launches to the login page, NaHome logs
 * in from there, and OpcaoDosAjustes and OpcaoDaHome open an options popup and pick an item by
 * position. Static recorders such as Clipboard.Texto, SnackBarExtensions.Exibidas,
 * Share.Compartilhados, Hospedeiro.Intents and BarcodeManager.Ouvintes capture platform calls.
 * FilePicker.Arquivo sets what the picker returns, so tests reset it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using Com.Datalogic.Decode;
using ElreTo.Models;
using ElreTo.Pages.Comum;
using ElreTo.Pages.Config;
using ElreTo.Pages.Home;
using ElreTo.Pages.Login;
using Rg.Plugins.Popup.Services;
using SQLite;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ElreTo.Tests
{
    /// <summary>The log page, the home page's options menu (refresh, theme, log out) and the Android head's behaviours.</summary>
    public class LogOpcoesAndroidTests
    {
        /// <summary>
        /// Hoje is read once, and the seeded log times and the dates typed into the pickers are all
        /// relative to it.
        /// </summary>
        static readonly DateTime Hoje = DateTime.Today;

        /// <summary>Settings row 1 on the server stand-in (plus what `semear` adds), then the app started.</summary>
        static Aparelho Iniciar(Action<SQLiteConnection> semear = null, string host = null)
        {
            var aparelho = new Aparelho();
            using (var db = new SQLiteConnection(aparelho.Banco))
            {
                db.CreateTable<ConfigSistemaModel>();
                db.CreateTable<LogModel>();
                // The ?? only replaces null, so passing an empty host stores an empty host; the
                // import test relies on that later.
                db.Insert(new ConfigSistemaModel { Id = 1, Host = host ?? "localhost:" + new Uri(aparelho.Servidor.Url).Port, IdEmpresa = 1 });
                semear?.Invoke(db);
            }
            aparelho.Lancar();
            return aparelho;
        }

        static Aparelho NaHome()
        {
            var aparelho = Iniciar();
            Hospedeiro.Digitar("etrUsuario", "joao");
            Hospedeiro.Digitar("etrSenha", "1234");
            Hospedeiro.Tocar("BtnEntrar");
            Hospedeiro.Processar(() => Hospedeiro.Pagina is HomePage);
            Assert.IsType<HomePage>(Hospedeiro.Pagina);
            // The wait ends once the opening refresh has left a snackbar text and no popup is
            // open.
            Hospedeiro.Processar(() => !Hospedeiro.Popups.Any() && ((Label)Hospedeiro.Achar("LblSnackBar")).Text != null);
            return aparelho;
        }

        /// <summary>From the login page: the settings page and its options menu.</summary>
        static void OpcoesDosAjustes()
        {
            // The settings button is tapped only from the login page, so a second call made while
            // already on ConfigPage just reopens the menu.
            if (!(Hospedeiro.Pagina is ConfigPage)) Hospedeiro.Tocar("BtnConfiguracoes");
            Hospedeiro.Processar(() => Hospedeiro.Achar("TbiOpcoes") != null);
            Hospedeiro.Tocar("TbiOpcoes");
            Hospedeiro.Processar(() => Hospedeiro.Popups.Any());
        }

        static void OpcaoDosAjustes(int n)
        {
            OpcoesDosAjustes();
            // Settings options by position: 1 opens the log page, 2 shares the log, 3 shares the
            // database after the support password, and 4 imports a database after it.
            Hospedeiro.TocarItem(n);
        }

        static void OpcaoDaHome(int n)
        {
            Hospedeiro.Tocar("BtnConfiguracoes");
            // Single also checks that exactly one popup, the home options menu, opened. Its items
            // by position are 1 refresh, 2 toggle theme and 3 log out.
            Assert.IsType<OpcoesPage>(Hospedeiro.Popups.Single());
            Hospedeiro.TocarItem(n);
            Hospedeiro.Processar(() => !Hospedeiro.Popups.Any());
        }

        static string[] Logs() => ((CollectionView)Hospedeiro.Achar("ltvLog")).ItemsSource.Cast<LogModel>().Select(l => l.Texto).ToArray();
        /// <summary>
        /// The password is rebuilt from today's date on each read, so it matches what the app
        /// expects on the day the test runs.
        /// </summary>
        static string SenhaSuporte => "NTPDV." + DateTime.Now.Date.ToString("yydd");
        static ConfigSistemaModel Config(Aparelho a) { using var db = new SQLiteConnection(a.Banco); return db.Find<ConfigSistemaModel>(1); }

        [Fact]
        public void PaginaDeLog_RecentesPrimeiroFiltraPorDataTipoETextoECopia()
        {
            // One error is seeded late yesterday and two entries just after midnight today, one
            // ERROR and one INFO.
            using var aparelho = Iniciar(db => db.InsertAll(new[]
            {
                new LogModel { DataHora = Hoje.AddDays(-1).AddHours(23), Tipo = "ERROR", Objeto = "Ontem", Texto = "Falha de ontem" },
                new LogModel { DataHora = Hoje.AddMinutes(1), Tipo = "ERROR", Objeto = "Teste", Texto = "Falha ao enviar" },
                new LogModel { DataHora = Hoje.AddMinutes(2), Tipo = "INFO", Objeto = "Teste", Texto = "falha ignorada" },
            }));
            OpcaoDosAjustes(1);
            Hospedeiro.Processar(() => Hospedeiro.Pagina is LogPage);
            Assert.IsType<LogPage>(Hospedeiro.Pagina);

            // Today only, newest first: what the app itself wrote while opening the pages, then the seeds.
            var todos = Logs();
            // The page opens filtered to today, newest first, so yesterday's entry is absent and
            // the app's own page-opening entries come before the seeds.
            Assert.Equal(new[] { "Abertura da página OpcoesPage", "Abertura da página ConfigPage", "Abertura da página LoginPage", "falha ignorada", "Falha ao enviar" }, todos);

            // Tapping the first entry opens an alert with its text, and its copy button puts that
            // text on the clipboard and shows a snackbar.
            Hospedeiro.TocarItem(1);
            var alerta = Assert.IsType<DisplayAlertPage>(Hospedeiro.Popups.Single());
            Assert.NotNull(Hospedeiro.Achar("Abertura da página OpcoesPage"));
            Hospedeiro.Tocar("Copiar log");
            Assert.Empty(Hospedeiro.Popups);
            Assert.Equal("Abertura da página OpcoesPage", Clipboard.Texto);
            Assert.Equal("Log copiado com sucesso!", SnackBarExtensions.Exibidas.Last());

            // The "Erros" type keeps only ERROR entries, which drops the app's INFO entries and
            // the lowercase INFO seed.
            Hospedeiro.Digitar("pckTipo", "Erros");
            Assert.Equal(new[] { "Falha ao enviar" }, Logs());
            Hospedeiro.Digitar("dpInicio", Hoje.AddDays(-1).ToString("dd/MM/yyyy"));
            Assert.Equal(new[] { "Falha ao enviar", "Falha de ontem" }, Logs());
            // The search applies on the image button beside the entry; "ONTEM" finding only
            // yesterday's entry shows the match ignores case.
            Hospedeiro.Digitar("etrPesquisa", "ONTEM");
            Hospedeiro.Tocar(((Entry)Hospedeiro.Achar("etrPesquisa")).Parent.LogicalChildren.OfType<ImageButton>().Single());
            Assert.Equal(new[] { "Falha de ontem" }, Logs());
            Hospedeiro.Digitar("etrPesquisa", "falha");
            Hospedeiro.Digitar("pckTipo", "Todos");
            Assert.Equal(new[] { "falha ignorada", "Falha ao enviar", "Falha de ontem" }, Logs());

            // An inverted range shows its message and keeps the list.
            Hospedeiro.Digitar("dpInicio", Hoje.AddDays(1).ToString("dd/MM/yyyy"));
            Assert.IsType<DisplayAlertPage>(Hospedeiro.Popups.Single());
            Assert.NotNull(Hospedeiro.Achar("Data inicial não pode ser maior que final, altere as datas informadas e tente novamente."));
            Assert.Equal(3, Logs().Length);
        }

        [Fact]
        public void MenuDeOpcoes_AtualizaESaiParaOLogin()
        {
            using var aparelho = NaHome();
            aparelho.Servidor.Dados.Inventarios.Add(new Servidor.Inventario { IdInventario = 103, IdEmpresa = 1, Descricao = "Inventário da padaria", DescricaoLocalEstoque = "Padaria", StatusInventario = "A", ContagemAtual = 1, StatusContagem = "A" });

            // Refresh runs asynchronously after the menu closes, so the test waits until the list
            // holds both inventories.
            OpcaoDaHome(1);
            Hospedeiro.Processar(() => ((CollectionView)Hospedeiro.Achar("ClvInventario")).ItemsSource.Cast<InventarioModel>().Count() == 2);
            Assert.Contains("Inventário da padaria", ((CollectionView)Hospedeiro.Achar("ClvInventario")).ItemsSource.Cast<InventarioModel>().Select(i => i.Descricao));

            // Logging out returns to the login page with the user name kept in its entry.
            OpcaoDaHome(3);
            Assert.IsType<LoginPage>(Hospedeiro.Pagina);
            Assert.Equal("joao", ((Entry)Hospedeiro.Achar("etrUsuario")).Text);
        }

        [Fact]
        public void AlterarTema_AlternaAsCoresGravaEPintaAsBarras()
        {
            using var aparelho = NaHome();
            var janela = Hospedeiro.Atual.Window;

            // The first toggle goes from the dark theme to the light one (IdTema 1), saves its
            // colours and repaints both system bars; the light status bar flag makes the icons
            // dark.
            OpcaoDaHome(2);
            var claro = Config(aparelho);
            Assert.Equal((1, "#E0E0E0", "#9E9E9E", "#1a1a1a"), (claro.IdTema, claro.PrimaryColor, claro.SecondaryColor, claro.PrimaryTextColor));
            Assert.Equal(Color.FromHex("#E0E0E0"), Xamarin.Forms.Application.Current.Resources["PrimaryColor"]);
            Assert.Equal(Color.FromHex("#1a1a1a"), Xamarin.Forms.Application.Current.Resources["SecondaryTextColor"]);
            Assert.Equal(Color.FromHex("#9E9E9E"), HomePage.SecondaryColor);
            Assert.Equal("#FFE0E0E0", janela.StatusBarColor.ToString());
            Assert.Equal("#FF9E9E9E", janela.NavigationBarColor.ToString());
            Assert.Equal((Android.Views.StatusBarVisibility)Android.Views.SystemUiFlags.LightStatusBar, janela.DecorView.SystemUiVisibility);

            // The second toggle goes back to IdTema 0 and clears the light status bar flag.
            OpcaoDaHome(2);
            var escuro = Config(aparelho);
            Assert.Equal((0, "#1a1a1a", "#373737", "#FFF"), (escuro.IdTema, escuro.PrimaryColor, escuro.SecondaryColor, escuro.PrimaryTextColor));
            Assert.Equal(Color.FromHex("#1a1a1a"), Xamarin.Forms.Application.Current.Resources["PrimaryColor"]);
            Assert.Equal("#FF1A1A1A", janela.StatusBarColor.ToString());
            Assert.Equal("#FF373737", janela.NavigationBarColor.ToString());
            Assert.Equal(Android.Views.StatusBarVisibility.Visible, janela.DecorView.SystemUiVisibility);
        }

        [Fact]
        public void Voltar_FechaOPopupDeCimaENadaFazDuranteOCarregando()
        {
            using var aparelho = Iniciar();
            OpcoesDosAjustes();
            var opcoes = (OpcoesPage)Hospedeiro.Popups.Single();

            // Back closes the top popup, and its PopupClosedTask completes, so anything awaiting
            // the popup resumes.
            Hospedeiro.Voltar();
            Assert.Empty(Hospedeiro.Popups);
            Assert.IsType<ConfigPage>(Hospedeiro.Pagina);
            Assert.True(opcoes.PopupClosedTask.IsCompleted);

            // The support password popup: back closes it and ends its wait, unconfirmed.
            OpcaoDosAjustes(3);
            var senha = (EntryPage)Hospedeiro.Popups.Single();
            Hospedeiro.Voltar();
            Assert.Empty(Hospedeiro.Popups);
            Assert.True(senha.PopupClosedTask.IsCompleted);

            // While a LoadingPage is on top, back does nothing, neither closing it nor leaving
            // ConfigPage.
            var carregando = new LoadingPage("Carregando...");
            PopupNavigation.Instance.PushAsync(carregando);
            Hospedeiro.Processar();
            Hospedeiro.Voltar();
            Assert.Same(carregando, Hospedeiro.Popups.Single());
            Assert.IsType<ConfigPage>(Hospedeiro.Pagina);
            PopupNavigation.Instance.RemovePageAsync(carregando);
            Hospedeiro.Processar();

            // With no popups left, back pops ConfigPage to the login page.
            Hospedeiro.Voltar();
            Assert.IsType<LoginPage>(Hospedeiro.Pagina);
        }

        [Fact]
        public void Leitor_OuveEntreResumeEPause_FonteFixa()
        {
            using var aparelho = Iniciar();
            var atividade = Hospedeiro.Atual;
            Assert.IsType<ElreTo.Droid.MainActivity>(atividade);
            // The activity fixes the font scale at 0.9 whatever the device setting is.
            Assert.Equal(0.9f, atividade.Resources.Configuration.FontScale);
            string lido = null;
            var dono = new object();
            // A scan reaches forms code as a "BarCode" message sent by the Application with the
            // code as its argument.
            MessagingCenter.Subscribe<Xamarin.Forms.Application, string>(dono, "BarCode", (_, codigo) => lido = codigo);
            try
            {
                Assert.Contains((IReadListener)atividade, BarcodeManager.Ouvintes);
                Hospedeiro.Ler("7891234567895");
                Assert.Equal("7891234567895", lido);

                // Back on the first page leaves the app: the activity pauses and stops listening.
                Hospedeiro.Voltar();
                Assert.True(Hospedeiro.Encerrado);
                Assert.DoesNotContain((IReadListener)atividade, BarcodeManager.Ouvintes);
            }
            finally { MessagingCenter.Unsubscribe<Xamarin.Forms.Application, string>(dono, "BarCode"); }
        }

        static Android.Graphics.Color Tinta(string entrada) =>
            ((Android.Content.Res.ColorStateList)((dynamic)Hospedeiro.Renderer(Hospedeiro.Achar(entrada))).Control.BackgroundTintList).Cor;

        [Fact]
        public void Arquivos_CompartilhaLogEBancoNaPastaDoAparelhoEImporta()
        {
            using var aparelho = Iniciar(host: "");
            // Shared files are written to this folder under the device's storage.
            var pasta = Path.Combine(aparelho.Pasta, "sdcard", "Cymeria");
            Assert.Equal(Android.Graphics.Color.White, Tinta("etrUsuario"));

            OpcaoDosAjustes(2);
            var log = Path.Combine(pasta, "ElreToLog.txt");
            // Option 2 writes the log to a text file in the shared folder and shares it; each line
            // carries its type, object and text.
            Assert.Equal(log, Share.Compartilhados.Last());
            Assert.Contains("INFO", File.ReadAllText(log));
            Assert.Contains("ConfigPage - Abertura da página ConfigPage", File.ReadAllText(log));

            // The support password popup: its entry is tinted dark; a wrong password shares nothing.
            OpcaoDosAjustes(3);
            Assert.IsType<EntryPage>(Hospedeiro.Popups.Single());
            Assert.Equal(Android.Graphics.Color.Rgb(26, 26, 26), Tinta("entry"));
            // A wrong password opens an alert and shares nothing; the right one shares the app's
            // database and leaves a copy in the folder.
            Hospedeiro.Digitar("entry", "errada");
            Hospedeiro.Tocar("Confirmar");
            Assert.IsType<DisplayAlertPage>(Hospedeiro.Popups.Single());
            Hospedeiro.Tocar("BtnOk");
            OpcaoDosAjustes(3);
            Hospedeiro.Digitar("entry", SenhaSuporte);
            Hospedeiro.Tocar("Confirmar");
            Assert.Equal(aparelho.Banco, Share.Compartilhados.Last());
            Assert.True(File.Exists(Path.Combine(pasta, "ElreTo.db")));

            // Import from a file that is not there: the failure is shown and the app's database stays.
            FilePicker.Arquivo = Path.Combine(aparelho.Pasta, "nao-existe.db");
            OpcaoDosAjustes(4);
            Hospedeiro.Digitar("entry", SenhaSuporte);
            Hospedeiro.Tocar("Confirmar");
            Assert.True(Hospedeiro.Processar(() => Hospedeiro.Popups.Any(p => p is DisplayAlertPage)));
            Assert.Contains("Falha ao importar Banco de Dados!", Hospedeiro.Descrever());
            Hospedeiro.Tocar("BtnOk");
            Assert.Equal("", Config(aparelho).Host);

            // Import: the picked database replaces the app's and the page reloads the settings from it.
            var outro = Path.Combine(aparelho.Pasta, "outro.db");
            using (var db = new SQLiteConnection(outro))
            {
                db.CreateTable<ConfigSistemaModel>();
                db.Insert(new ConfigSistemaModel { Id = 1, Host = "servidor.importado:8080" });
            }
            FilePicker.Arquivo = outro;
            try
            {
                OpcaoDosAjustes(4);
                Hospedeiro.Digitar("entry", SenhaSuporte);
                Hospedeiro.Tocar("Confirmar");
            }
            finally { FilePicker.Arquivo = null; }
            // After the import, the settings page reloads and shows the host taken from the picked
            // database, which the app now reads.
            Assert.Equal("servidor.importado:8080", ((Entry)Hospedeiro.Achar("etrIP")).Text);
            Assert.Equal("servidor.importado:8080", Config(aparelho).Host);
        }

        [Fact]
        public void SalvarApk_GravaEIniciaAInstalacao()
        {
            using var aparelho = Iniciar();
            // SalvarApk writes the bytes to a file, returns its path and starts an install intent
            // for it.
            var caminho = new ElreTo.Droid.Util.Interfaces.FileHelper().SalvarApk("elreto.apk", new byte[] { 1, 2, 3 });

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(caminho));
            var intent = Hospedeiro.Intents.Last();
            Assert.Equal(Android.Content.Intent.ActionView, intent.Action);
            Assert.Equal("application/vnd.android.package-archive", intent.Type);
            // The file is exposed through the app's content provider URI, not a file path.
            Assert.Equal("content://br.com.elreto.mobile.provider/elreto.apk", intent.Data.ToString());
            // HasFlag with the combined value passes only if both flags are set.
            Assert.True(intent.Flags.HasFlag(Android.Content.ActivityFlags.NewTask | Android.Content.ActivityFlags.GrantReadUriPermission));
        }

        [Fact]
        public void HttpClientHandler_RecusaCertificadoComErro()
        {
            using var aparelho = Iniciar();
            var handler = DependencyService.Get<ElreTo.Utils.Interfaces.IHttpClientHandler>().GetInsecureHandler();

            Assert.IsAssignableFrom<Xamarin.Android.Net.AndroidClientHandler>(handler);
            // The certificate callback returns false for a name-mismatch error, so such
            // connections are refused.
            Assert.False(handler.ServerCertificateCustomValidationCallback(new HttpRequestMessage(HttpMethod.Get, "https://servidor.local/v5"), null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
        }
    }
}
