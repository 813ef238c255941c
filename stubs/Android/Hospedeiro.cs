// Stand-in for the Android host: the host itself. It chooses the storage folder, starts activities as
// Android does, pumps the main thread, creates the registered renderers for what is on screen, and
// acts as the user (tap, type, scan, back). The launcher (stubs/Lancador) and the tests both drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Android.App;
using Android.Content;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

public static class Hospedeiro
{
	static ConditionalWeakTable<Element, IVisualElementRenderer> renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
	static readonly ConditionalWeakTable<object, Element> itens = new ConditionalWeakTable<object, Element>();

	/// <summary>The folder that holds what the device stores (HOME, the shared storage, the printers' output).</summary>
	public static string Pasta { get; private set; } = Path.GetFullPath(".run");
	/// <summary>The Bluetooth printers bonded to the device.</summary>
	public static List<string> Impressoras { get; } = new List<string>();
	/// <summary>Every intent started, in order.</summary>
	public static List<Intent> Intents { get; } = new List<Intent>();
	public static Activity Atual { get; private set; }
	/// <summary>True once the last activity finished (back on the first page) or the app quit.</summary>
	public static bool Encerrado { get; private set; }

	/// <summary>
	/// Makes the calling thread the main thread and `pasta` the device's storage; the printers come from
	/// ELRETO_IMPRESSORAS ("Nome1;Nome2").
	/// </summary>
	public static void Preparar(string pasta)
	{
		Pasta = Path.GetFullPath(pasta);
		Directory.CreateDirectory(Pasta);
		Environment.SetEnvironmentVariable("HOME", Pasta);
		// The app's private files (SpecialFolder.Personal) are HOME/Documents here, which must exist.
		Directory.CreateDirectory(Path.Combine(Pasta, "Documents"));
		Impressoras.Clear();
		Impressoras.AddRange((Environment.GetEnvironmentVariable("ELRETO_IMPRESSORAS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries));
		Intents.Clear();
		// The app that ran before ends as on a device: its popups close, its page disappears, its activity pauses.
		_ = PopupNavigation.Instance.PopAllAsync(false);
		((IPageController)Xamarin.Forms.Application.Current?.MainPage)?.SendDisappearing();
		Atual?.Pausar();
		Atual = null;
		Encerrado = false;
		renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
		FilaPrincipal.Assumir();
	}

	/// <summary>Launches the app's main launcher activity as Android does, and runs until the screen settles.</summary>
	public static Activity Lancar(Assembly app)
	{
		var lancadora = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
		Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, lancadora));
		Processar();
		return Atual;
	}

	internal static void Iniciar(Intent intent)
	{
		Intents.Add(intent);
		if (intent.Componente != null && typeof(Activity).IsAssignableFrom(intent.Componente))
			FilaPrincipal.Postar(() => Abrir(intent.Componente));
	}

	static void Abrir(Type tipo)
	{
		var modo = tipo.GetCustomAttribute<ActivityAttribute>()?.LaunchMode;
		if (Atual?.GetType() == tipo && modo == Android.Content.PM.LaunchMode.SingleTop) return;
		Atual?.Pausar();
		Atual = (Activity)Activator.CreateInstance(tipo);
		Atual.Criar(null);
		Atual.Retomar();
	}

	internal static void Fechar(Activity atividade)
	{
		if (atividade != null && atividade != Atual) return;
		Atual?.Pausar();
		Encerrado = true;
	}

	/// <summary>Pumps the main thread until the screen settles (or `ate` holds), then renders it.</summary>
	public static bool Processar(Func<bool> ate = null, int maxMs = 15000)
	{
		var ok = FilaPrincipal.Processar(ate, maxMs: maxMs);
		Renderizar();
		return ok;
	}

	/// <summary>The page on screen (the top modal page, or the current page of a navigation page).</summary>
	public static Page Pagina
	{
		get
		{
			var pagina = Xamarin.Forms.Application.Current?.MainPage;
			pagina = pagina?.Navigation.ModalStack.LastOrDefault() ?? pagina;
			return pagina is NavigationPage nav ? nav.CurrentPage : pagina;
		}
	}

	/// <summary>The popups shown, the top one last.</summary>
	public static IReadOnlyList<Page> Popups => PopupNavigation.Instance.PopupStack.ToList();

	static IEnumerable<Page> Telas()
	{
		var principal = Xamarin.Forms.Application.Current?.MainPage;
		if (principal == null) yield break;
		principal = principal.Navigation.ModalStack.LastOrDefault() ?? principal;
		if (principal is NavigationPage) yield return principal;
		yield return Pagina;
		foreach (var p in Popups) yield return p;
	}

	static IEnumerable<Element> Arvore(Element raiz)
	{
		yield return raiz;
		if (raiz is NavigationPage) yield break;
		foreach (var filho in ((IElementController)raiz).LogicalChildren.ToList())
			foreach (var e in Arvore(filho)) yield return e;
	}

	/// <summary>Creates the renderer registered with ExportRenderer for each element on screen that has none yet.</summary>
	public static void Renderizar()
	{
		foreach (var pagina in Telas().ToList())
		{
			if (pagina.Bounds.Width <= 0) pagina.Layout(new Rectangle(0, 0, 360, 640));
			foreach (var e in Arvore(pagina).OfType<VisualElement>().ToList())
			{
				if (renderers.TryGetValue(e, out _)) continue;
				var tipo = Registrar.Registered.GetHandlerType(e.GetType());
				if (tipo == null || !typeof(IVisualElementRenderer).IsAssignableFrom(tipo)) continue;
				var renderer = (IVisualElementRenderer)Activator.CreateInstance(tipo, Forms.Context);
				renderers.Add(e, renderer);
				renderer.SetElement(e);
			}
		}
	}

	/// <summary>The renderer the host created for an element, if any.</summary>
	public static IVisualElementRenderer Renderer(Element elemento) => renderers.TryGetValue(elemento, out var r) ? r : null;

	// The names that a page's XAML gave (the fields InitializeComponent set).
	static Dictionary<Element, string> Nomes(Element pagina)
	{
		var nomes = new Dictionary<Element, string>();
		for (var t = pagina.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
				if (f.GetValue(pagina) is Element e && e != pagina) nomes.TryAdd(e, f.Name);
		return nomes;
	}

	static string Texto(Element e) => e switch
	{
		Label l => l.Text ?? l.FormattedText?.ToString(),
		Button b => b.Text,
		ToolbarItem t => t.Text,
		_ => null,
	};

	/// <summary>The element on screen with that name or text; the top popup first.</summary>
	public static Element Achar(string alvo)
	{
		foreach (var tela in Telas().Reverse())
		{
			var nomes = Nomes(tela);
			var elementos = Arvore(tela).Concat(tela.ToolbarItems).Concat(nomes.Keys).Distinct().ToList();
			var achado = elementos.FirstOrDefault(e => nomes.TryGetValue(e, out var n) && n.Equals(alvo, StringComparison.OrdinalIgnoreCase))
				?? elementos.FirstOrDefault(e => string.Equals((Texto(e) ?? (e as Entry)?.Placeholder)?.Trim(), alvo, StringComparison.OrdinalIgnoreCase) && Visivel(e));
			if (achado != null) return achado;
		}
		return null;
	}

	static bool Visivel(Element e)
	{
		for (; e != null; e = e.Parent) if (e is VisualElement v && !v.IsVisible) return false;
		return true;
	}

	/// <summary>Taps an element: a button clicks, a toolbar item runs, otherwise the nearest tap gesture fires.</summary>
	public static void Tocar(string alvo) => Tocar(Achar(alvo) ?? throw new ArgumentException("nada na tela com nome ou texto '" + alvo + "'"));

	public static void Tocar(Element elemento)
	{
		switch (elemento)
		{
			case Button b: if (b.IsEnabled) ((IButtonController)b).SendClicked(); break;
			case ImageButton b: if (b.IsEnabled) ((IButtonController)b).SendClicked(); break;
			case ToolbarItem t: ((IMenuItemController)t).Activate(); break;
			case CheckBox c: c.IsChecked = !c.IsChecked; break;
			case Switch s: s.IsToggled = !s.IsToggled; break;
			case DatePicker d: (Renderer(d) as DatePickerRenderer)?.Control.PerformClick(); break;
			default:
				for (var e = elemento; e != null; e = e.Parent)
					if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is var toques && toques.Count > 0)
					{
						// Every tap recognizer of the touched view fires (an AnimationBehavior adds its own); a disabled view takes no touch.
						if (v.IsEnabled) toques.ForEach(t => t.SendTapped(v));
						break;
					}
				break;
		}
		Processar();
	}

	/// <summary>Types into an entry, editor or search box (a picker takes the item's text, a date picker a date).</summary>
	public static void Digitar(string alvo, string texto)
	{
		switch (Achar(alvo))
		{
			case InputView i: i.SetValue(i is Entry ? Entry.TextProperty : i is Editor ? Editor.TextProperty : SearchBar.TextProperty, texto); break;
			case Picker p: p.SelectedIndex = p.Items.IndexOf(texto); break;
			case DatePicker d: d.Date = DateTime.Parse(texto, new CultureInfo("pt-BR")); break;
			default: throw new ArgumentException("nenhum campo '" + alvo + "'");
		}
		Processar();
	}

	/// <summary>A read of the hardware scanner.</summary>
	public static void Ler(string codigo)
	{
		Com.Datalogic.Decode.BarcodeManager.Ler(codigo);
		Processar();
	}

	/// <summary>The back button.</summary>
	public static void Voltar()
	{
#pragma warning disable CS0618
		Atual.OnBackPressed();
#pragma warning restore CS0618
		Processar();
	}

	// The items of a list on screen, each as the view its template makes (kept per item).
	static List<(object item, Element vista)> Itens(Element lista)
	{
		var (fonte, modelo) = lista is ListView lv ? (lv.ItemsSource, lv.ItemTemplate) : lista is ItemsView iv ? (iv.ItemsSource, iv.ItemTemplate) : (null, null);
		var itensLista = new List<(object, Element)>();
		foreach (var item in fonte?.Cast<object>() ?? Enumerable.Empty<object>())
		{
			if (!itens.TryGetValue(item, out var vista) || vista.Parent != lista)
			{
				var m = modelo is DataTemplateSelector s ? s.SelectTemplate(item, lista) : modelo;
				vista = m?.CreateContent() as Element ?? new Label { Text = item?.ToString() };
				vista.BindingContext = item;
				vista.Parent = lista;
				itens.AddOrUpdate(item, vista);
			}
			itensLista.Add((item, vista));
		}
		return itensLista;
	}

	static Element ListaNaTela() => Telas().Reverse().SelectMany(t => Arvore(t)).FirstOrDefault(e => (e is ListView || e is ItemsView) && Visivel(e) && Itens(e).Count > 0);

	/// <summary>Taps the n-th item (from 1) of the list on screen (the top popup's first).</summary>
	public static void TocarItem(int n)
	{
		var lista = ListaNaTela() ?? throw new ArgumentException("nenhuma lista na tela");
		var (item, vista) = Itens(lista)[n - 1];
		// A tap gesture inside the row takes the touch (as on Android); otherwise the list's own row tap.
		if (Arvore(vista).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) is View toque) Tocar(toque);
		else if (lista is ListView lv) ((IListViewController)lv).NotifyRowTapped(n - 1, vista as Cell);
		else ((SelectableItemsView)lista).SelectedItem = item;
		Processar();
	}

	/// <summary>Taps the k-th visible button (from 1) inside the n-th item of the list on screen.</summary>
	public static void TocarItem(int n, int botao)
	{
		var lista = ListaNaTela() ?? throw new ArgumentException("nenhuma lista na tela");
		Tocar(Arvore(Itens(lista)[n - 1].vista).Where(e => (e is Button || e is ImageButton) && Visivel(e)).ElementAt(botao - 1));
	}

	/// <summary>The screen as text: the page, its elements and lists, then each popup.</summary>
	public static string Descrever()
	{
		var sb = new StringBuilder();
		var pagina = Pagina;
		if (pagina == null) return "(nada na tela)";
		sb.AppendLine($"== {pagina.GetType().Name}{(string.IsNullOrEmpty(pagina.Title) ? "" : ": " + pagina.Title)}");
		foreach (var t in pagina.ToolbarItems) sb.AppendLine($"  [toolbar] {t.Text}");
		Escrever(pagina, Nomes(pagina), sb, "  ");
		foreach (var popup in Popups)
		{
			sb.AppendLine($"-- popup {popup.GetType().Name}");
			Escrever(popup, Nomes(popup), sb, "  ");
		}
		return sb.ToString();
	}

	static void Escrever(Element e, Dictionary<Element, string> nomes, StringBuilder sb, string recuo)
	{
		if (e is VisualElement ve && !ve.IsVisible) return;
		nomes.TryGetValue(e, out var nome);
		var n = nome == null ? "" : " " + nome;
		var linha = e switch
		{
			Label l => (l.Text ?? l.FormattedText?.ToString()) is string t && t.Length > 0 ? t : null,
			Entry en => $"[entry{n}] \"{en.Text}\"" + (en.IsPassword ? " (senha)" : "") + $" ({en.Placeholder})",
			Editor ed => $"[editor{n}] \"{ed.Text}\"",
			SearchBar s => $"[busca{n}] \"{s.Text}\" ({s.Placeholder})",
			Button b => $"[botão{n}] {b.Text}" + (b.IsEnabled ? "" : " (desativado)"),
			ImageButton => $"[botão{n}]",
			Picker p => $"[lista{n}] {p.SelectedItem ?? p.Title}",
			DatePicker d => $"[data{n}] {d.Date:dd/MM/yyyy}",
			Switch s => $"[chave{n}] {(s.IsToggled ? "ligada" : "desligada")}",
			CheckBox c => $"[marca{n}] {(c.IsChecked ? "x" : " ")}",
			View v when nome != null && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() => $"[toque{n}]",
			_ => null,
		};
		if (linha != null) sb.AppendLine(recuo + linha);
		if (e is ListView || e is ItemsView)
		{
			var i = 0;
			foreach (var (_, vista) in Itens(e))
				sb.AppendLine($"{recuo}  {++i}. " + string.Join(" | ", TextosItem(vista)));
			return;
		}
		foreach (var filho in ((IElementController)e).LogicalChildren) Escrever(filho, nomes, sb, recuo + (linha == null ? "" : "  "));
	}

	static IEnumerable<string> TextosItem(Element vista)
	{
		if (vista is TextCell tc) return new[] { tc.Text, tc.Detail }.Where(t => !string.IsNullOrEmpty(t));
		if (vista is ViewCell vc) vista = vc.View;
		return Arvore(vista).Where(Visivel).Select(Texto).Where(t => !string.IsNullOrWhiteSpace(t));
	}
}
