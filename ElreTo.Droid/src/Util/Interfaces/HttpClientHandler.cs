using Android.Net;
using Javax.Net.Ssl;
using ElreTo.Utils.Interfaces;
using System;
using Xamarin.Android.Net;

[assembly: Xamarin.Forms.Dependency(typeof(ElreTo.Droid.Util.Interfaces.HttpClientHandler))]
namespace ElreTo.Droid.Util.Interfaces
{
	/// <summary>
	/// Registered with the Forms DependencyService for IHttpClientHandler. Callers get a plain
	/// AndroidClientHandler.
	/// </summary>
	public class HttpClientHandler : IHttpClientHandler
	{
		public System.Net.Http.HttpClientHandler GetInsecureHandler()
		{
			// The platform checks the certificate and the host name.
			return new AndroidClientHandler();
		}
	}

	class IgnoreSSLClientHandler : AndroidClientHandler
	{
		protected override SSLSocketFactory ConfigureCustomSSLSocketFactory(HttpsURLConnection connection) => SSLCertificateSocketFactory.GetInsecure(15000, null);


		protected override IHostnameVerifier GetSSLHostnameVerifier(HttpsURLConnection connection) => new IgnoreSSLHostnameVerifier();
	}

	class IgnoreSSLHostnameVerifier : Java.Lang.Object, IHostnameVerifier
	{
		public bool Verify(string hostname, ISSLSession session) => true;
	}
}
