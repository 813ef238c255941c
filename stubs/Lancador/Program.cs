// Stand-in for the Android device's launcher: starts the server stand-in on a loopback port, points the
// app's ERP address at it, launches the app's main launcher activity on the Android stand-in with its
// storage under .run/, prints the screen, and takes lines:
//   tap <name or text> | item <n> | type <field> <text> | scan <code> | camera <code> | file <path> | back | quit
using System;
using System.IO;

var raiz = Directory.GetCurrentDirectory();
while (raiz != null && !File.Exists(Path.Combine(raiz, "ElreTo.sln"))) raiz = Path.GetDirectoryName(raiz);
raiz ??= Directory.GetCurrentDirectory();

using var servidor = new Servidor.ServidorLocal();
ElreTo.Utils.Definicao.UrlMeuErp = servidor.Iniciar();
Console.WriteLine("servidor: " + servidor.Url);

Hospedeiro.Preparar(Path.Combine(raiz, ".run"));
Executar(() => Hospedeiro.Lancar(typeof(ElreTo.Droid.MainActivity).Assembly));
Mostrar();

string linha;
while (!Hospedeiro.Encerrado && (linha = Console.ReadLine()) != null)
{
	// What came due on the main thread while the user typed (fired timers, continuations) runs first, as on a device.
	Executar(() => Xamarin.Forms.FilaPrincipal.Processar(quietoMs: 0));
	var partes = linha.Trim().Split(' ', 2);
	var resto = partes.Length > 1 ? partes[1].Trim() : "";
	switch (partes[0])
	{
		case "tap": Executar(() => Hospedeiro.Tocar(resto)); break;
		// "item <n> <k>" taps the k-th visible button inside the n-th item.
		case "item":
			var n = resto.Split(' ', 2);
			Executar(() => { if (n.Length > 1) Hospedeiro.TocarItem(int.Parse(n[0]), int.Parse(n[1])); else Hospedeiro.TocarItem(int.Parse(resto)); });
			break;
		case "type":
			var campo = resto.Split(' ', 2);
			Executar(() => Hospedeiro.Digitar(campo[0], campo.Length > 1 ? campo[1] : ""));
			break;
		case "scan": Executar(() => Hospedeiro.Ler(resto)); break;
		// A read of the camera view on screen (the scanner popup's), as a QR code.
		case "camera": Executar(() => { (Hospedeiro.Achar("scanView") as ZXing.Net.Mobile.Forms.ZXingScannerView)?.RaiseScanResult(new ZXing.Result(resto, null, null, ZXing.BarcodeFormat.QR_CODE)); Hospedeiro.Processar(); }); break;
		// The file that the file picker returns from now on.
		case "file": Xamarin.Essentials.FilePicker.Arquivo = Path.GetFullPath(resto); Console.WriteLine("arquivo: " + Xamarin.Essentials.FilePicker.Arquivo); continue;
		case "back": Executar(Hospedeiro.Voltar); break;
		case "quit": return;
		case "": Executar(() => Hospedeiro.Processar()); break;
		default:
			Console.WriteLine("comandos: tap <nome ou texto> | item <n> | type <campo> <texto> | scan <código> | camera <código> | file <caminho> | back | quit");
			continue;
	}
	Mostrar();
}

// The screen, then the snackbars shown and the files shared since the last line.
static void Mostrar()
{
	Console.Write(Hospedeiro.Descrever());
	var exibidas = Xamarin.CommunityToolkit.Extensions.SnackBarExtensions.Exibidas;
	for (; Avisos.Vistos < exibidas.Count; Avisos.Vistos++) Console.WriteLine("(aviso) " + exibidas[Avisos.Vistos]);
	var compartilhados = Xamarin.Essentials.Share.Compartilhados;
	for (; Avisos.Compartilhados < compartilhados.Count; Avisos.Compartilhados++) Console.WriteLine("(compartilhado) " + compartilhados[Avisos.Compartilhados]);
}

// What the app throws on the main thread is shown, and the next line goes on (as a crash report would).
static void Executar(Action acao)
{
	try { acao(); }
	catch (Exception ex) { Console.WriteLine("! " + ex.GetType().Name + ": " + ex.Message); }
}

static class Avisos
{
	public static int Vistos;
	public static int Compartilhados;
}
