using System;
using System.IO;
using Xunit;

// The app lives in statics (Application.Current, the main thread, the popup stack): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElreTo.Tests
{
    /// <summary>
    /// The device for one test: the server stand-in on a loopback port, a fresh storage folder, and the
    /// test's thread as the main thread. Lancar starts the app as the launcher does (SplashActivity, then
    /// MainActivity); the test then acts through Hospedeiro (Tocar, Digitar, Ler, Voltar, Processar).
    /// </summary>
    public sealed class Aparelho : IDisposable
    {
        public Servidor.ServidorLocal Servidor { get; } = new Servidor.ServidorLocal();
        public string Pasta { get; } = Path.Combine(Path.GetTempPath(), "elreto-" + Guid.NewGuid().ToString("N"));
        /// <summary>The app's database file (FileHelper.GetLocalFilePath).</summary>
        public string Banco => Path.Combine(Pasta, "Documents", "ElreTo.db");

        public Aparelho()
        {
            ElreTo.Utils.Definicao.UrlMeuErp = Servidor.Iniciar();
            Hospedeiro.Preparar(Pasta);
        }

        public Aparelho Lancar()
        {
            Hospedeiro.Lancar(typeof(ElreTo.Droid.MainActivity).Assembly);
            return this;
        }

        public void Dispose()
        {
            Servidor.Dispose();
            try { Directory.Delete(Pasta, true); } catch (IOException) { }
        }
    }
}
