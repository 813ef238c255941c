// Stand-in for the Android host: Android.Net, Javax.Net.Ssl and Xamarin.Android.Net (the HTTP
// handler, which runs on .NET's own HttpClientHandler and asks the subclass about certificates).
using System.Net.Security;

namespace Android.Net
{
	public class Uri
	{
		readonly string texto;
		Uri(string texto) => this.texto = texto;
		public static Uri Parse(string uriString) => new Uri(uriString);
		public override string ToString() => texto;
	}

	public class SSLSessionCache { }

	public static class SSLCertificateSocketFactory
	{
		/// <summary>A factory that accepts any certificate.</summary>
		public static Javax.Net.Ssl.SSLSocketFactory GetInsecure(int handshakeTimeoutMillis, SSLSessionCache cache) => new Javax.Net.Ssl.SSLSocketFactory(inseguro: true);
	}
}

namespace Javax.Net.Ssl
{
	public class SSLSocketFactory : Java.Lang.Object
	{
		public SSLSocketFactory(bool inseguro) => Inseguro = inseguro;
		public bool Inseguro { get; }
	}

	public class HttpsURLConnection : Java.Lang.Object
	{
		public HttpsURLConnection(System.Uri url) => Url = url;
		public System.Uri Url { get; }
	}

	public interface ISSLSession { }

	public interface IHostnameVerifier
	{
		bool Verify(string hostname, ISSLSession session);
	}
}

namespace Xamarin.Android.Net
{
	using Javax.Net.Ssl;

	public class AndroidClientHandler : System.Net.Http.HttpClientHandler
	{
		public AndroidClientHandler()
		{
			// A certificate with errors passes only when the subclass gives an insecure factory and
			// its host name verifier accepts the host.
			ServerCertificateCustomValidationCallback = (pedido, certificado, cadeia, erros) =>
			{
				if (erros == SslPolicyErrors.None) return true;
				var conexao = new HttpsURLConnection(pedido.RequestUri);
				return ConfigureCustomSSLSocketFactory(conexao)?.Inseguro == true
					&& GetSSLHostnameVerifier(conexao)?.Verify(pedido.RequestUri.Host, null) == true;
			};
		}

		protected virtual SSLSocketFactory ConfigureCustomSSLSocketFactory(HttpsURLConnection connection) => null;
		protected virtual IHostnameVerifier GetSSLHostnameVerifier(HttpsURLConnection connection) => null;
	}
}
