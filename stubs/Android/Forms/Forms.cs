// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init gives Xamarin.Forms its platform (services,
// main thread, ticker, device info, system resources) and registers the exported renderers.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static Context Context { get; private set; }
		public static bool IsInitialized { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			if (IsInitialized) return;
			IsInitialized = true;
			Device.PlatformServices = new ServicosPlataforma();
			Device.Info = new InfoAparelho();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, RecursosSistema>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
		}
	}

	/// <summary>Registers a renderer for an element type.</summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	class InfoAparelho : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(720, 1280);
		public override Size ScaledScreenSize => new Size(360, 640);
		public override double ScalingFactor => 2;
	}

	class RecursosSistema : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			var recursos = new ResourceDictionary();
			foreach (var chave in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
				Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
				recursos[chave] = new Style(typeof(Label));
			return recursos;
		}
	}

	class ServicosPlataforma : IPlatformServices
	{
		public bool IsInvokeRequired => !FilaPrincipal.NaThreadPrincipal;
		public string RuntimePlatform => Device.Android;
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => FilaPrincipal.Postar(action);
		public Ticker CreateTicker() => new TickerPrincipal();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
		public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
			NamedSize.Body => 16, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12,
			_ => 14,
		};

		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
			await new HttpClient().GetStreamAsync(uri, cancellationToken);

		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("isolated storage");

		public void OpenUriAction(Uri uri) => global::Android.App.Application.Context.StartActivity(
			new Intent(Intent.ActionView).SetData(global::Android.Net.Uri.Parse(uri.ToString())));

		/// <summary>The callback runs on the main thread after each interval while it returns true.</summary>
		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => FilaPrincipal.Postar(() =>
			{
				if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
				else timer.Dispose();
			}), null, interval, Timeout.InfiniteTimeSpan);
		}

		public void QuitApplication() => Hospedeiro.Fechar(null);

		/// <summary>Text is 8 units a character and one line high; other views 40 square.</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			var texto = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView as Entry)?.Text;
			var tamanho = texto == null ? new Size(40, 40) : new Size(Math.Min(widthConstraint, 8 * texto.Length + 16), view is Label ? 20 : 44);
			return new SizeRequest(tamanho);
		}
	}

	/// <summary>
	/// The ticker runs on the main thread: each turn of the queue sends one long step, so animations
	/// reach their end at the next turn and awaited ones finish.
	/// </summary>
	class TickerPrincipal : Ticker
	{
		protected override void EnableTimer() => FilaPrincipal.Ticker = () => SendSignals(100000);
		protected override void DisableTimer() => FilaPrincipal.Ticker = null;
	}

	/// <summary>The main thread: the thread that pumps this queue; posted work and await continuations run there.</summary>
	public sealed class FilaPrincipal : SynchronizationContext
	{
		static readonly System.Collections.Concurrent.ConcurrentQueue<Action> fila = new System.Collections.Concurrent.ConcurrentQueue<Action>();
		static readonly AutoResetEvent sinal = new AutoResetEvent(false);
		static int idThread = -1;
		internal static Action Ticker;

		public static bool NaThreadPrincipal => System.Environment.CurrentManagedThreadId == idThread;

		/// <summary>The calling thread becomes the main thread.</summary>
		public static void Assumir()
		{
			idThread = System.Environment.CurrentManagedThreadId;
			SetSynchronizationContext(new FilaPrincipal());
		}

		public static void Postar(Action acao) { fila.Enqueue(acao); sinal.Set(); }

		public override void Post(SendOrPostCallback d, object state) => Postar(() => d(state));
		public override void Send(SendOrPostCallback d, object state)
		{
			if (NaThreadPrincipal) { d(state); return; }
			using var feito = new ManualResetEventSlim();
			Postar(() => { try { d(state); } finally { feito.Set(); } });
			feito.Wait();
		}
		public override SynchronizationContext CreateCopy() => this;

		/// <summary>
		/// Runs the queued work until `ate` holds, or nothing arrived for `quietoMs`, or `maxMs` passed.
		/// Gives whether `ate` held (true when none was given and the queue went quiet).
		/// </summary>
		public static bool Processar(Func<bool> ate = null, int quietoMs = 300, int maxMs = 15000)
		{
			var inicio = System.Environment.TickCount64;
			var ultimo = inicio;
			while (true)
			{
				var agora = System.Environment.TickCount64;
				if (ate != null && ate()) return true;
				if (agora - inicio > maxMs) return false;
				if (ate == null && agora - ultimo > quietoMs) return true;
				Ticker?.Invoke();
				if (fila.TryDequeue(out var acao))
				{
					acao();
					ultimo = System.Environment.TickCount64;
				}
				else sinal.WaitOne(Ticker == null ? 20 : 5);
			}
		}
	}
}
