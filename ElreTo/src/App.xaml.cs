/*
 * Application entry point. The constructor sets process-wide HTTPS options through
 * ServicePointManager, loads the XAML resources, creates the SQLite store, applies the saved theme
 * colors and shows the login page inside a NavigationPage. Static helpers let other pages reapply
 * the theme or replace the root page. OnStart starts App Center reporting.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using ElreTo.Models;
using ElreTo.Pages.Login;
using ElreTo.Utils;
using ElreTo.Utils.Interfaces;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo {
    public partial class App : Application {

        /// <summary>
        /// These static values are shared by the whole app and stay 0 until something assigns them,
        /// since this class never sets them.
        /// </summary>
        public static int ActionBarHeight { get; set; }
        public static int StatusBarHeight { get; set; }
        public static int NavigationBarHeight { get; set; }

        public App() {
            ServicePointManager.CheckCertificateRevocationList = false;
            // The callback accepts a server certificate only when the platform reports no SSL
            // policy errors.
            ServicePointManager.ServerCertificateValidationCallback = delegate
            (
                object sender,
                X509Certificate certificate,
                X509Chain chain,
                SslPolicyErrors sslPolicyErrors
            )
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            // The bitwise OR enables both TLS 1.0 and TLS 1.2 for outgoing connections.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls12;

            // App.xaml resources load first, so the saved colors applied two lines below overwrite
            // them instead of being overwritten.
            InitializeComponent();
            SQLiteHelper.Criar();
            // When no configuration record with id 1 exists, a new ConfigSistemaModel supplies the
            // colors.
            CarregarTema(ConfigSistemaModel.Get(1) ?? new ConfigSistemaModel());
            MainPage = new NavigationPage(new LoginPage());
        }

        public static void CarregarTema(ConfigSistemaModel configSistema) {
            // As cores do tema salvas na configuração substituem as do App.xaml.
            Current.Resources["PrimaryColor"] = Color.FromHex(configSistema.PrimaryColor);
            Current.Resources["SecondaryColor"] = Color.FromHex(configSistema.SecondaryColor);
            Current.Resources["TertiaryColor"] = Color.FromHex(configSistema.TertiaryColor);
            Current.Resources["QuaternaryColor"] = Color.FromHex(configSistema.QuaternaryColor);
            Current.Resources["PrimaryTextColor"] = Color.FromHex(configSistema.PrimaryTextColor);
            Current.Resources["SecondaryTextColor"] = Color.FromHex(configSistema.SecondaryTextColor);
            Current.Resources["TertiaryTextColor"] = Color.FromHex(configSistema.TertiaryTextColor);
            Current.Resources["QuaternaryTextColor"] = Color.FromHex(configSistema.QuaternaryTextColor);
            // The platform-specific IApplication implementation is told to react to the new
            // resource colors.
            DependencyService.Get<IApplication>().AtualizarTema();
        }

        /// <summary>
        /// A new NavigationPage discards the previous stack, so Back cannot return to earlier
        /// pages.
        /// </summary>
        public static void AlterarTela(Page pagina) {
            Current.MainPage = new NavigationPage(pagina);
        }

        protected override void OnStart() {
            base.OnStart();

            // The license serial is set as the user id both before and after Start.
            AppCenter.SetUserId(LicencaModel.GetSerial());
            AppCenter.Start("<appcenter-app-secret>", typeof(Analytics), typeof(Crashes));

            AppCenter.SetUserId(LicencaModel.GetSerial());
        }

        protected override void OnSleep() {

        }

        protected override void OnResume() {

        }
    }
}
