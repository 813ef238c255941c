// Stand-in for Xamarin.Forms.Platform.Android: the activity that hosts Forms and the renderer base
// classes. A renderer gets its element through SetElement, as the platform gives it; its native
// control is a plain view that keeps what is set on it.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		public static int TabLayoutResource { get; set; }
		public static int ToolbarResource { get; set; }

		/// <summary>Shows the application's main page: it becomes the current application and starts.</summary>
		protected void LoadApplication(Application application)
		{
			Application.Current = application;
			application.SendStart();
			((IPageController)application.MainPage)?.SendAppearing();
			Hospedeiro.Renderizar();
			// A new main page takes the screen: the one shown disappears and the new one appears.
			var mostrada = application.MainPage;
			application.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName != nameof(Application.MainPage) || application.MainPage == mostrada) return;
				((IPageController)mostrada)?.SendDisappearing();
				mostrada = application.MainPage;
				((IPageController)mostrada)?.SendAppearing();
			};
		}

		bool pausada;
		protected override void OnResume() { if (pausada) Application.Current?.SendResume(); pausada = false; }
		protected override void OnPause() { pausada = true; Application.Current?.SendSleep(); }

		/// <summary>Forms handles the back button first (a navigation page pops); otherwise the activity ends.</summary>
		public override void OnBackPressed()
		{
			if (Application.Current?.MainPage?.SendBackButtonPressed() == true) return;
			base.OnBackPressed();
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public interface IVisualElementRenderer
	{
		VisualElement Element { get; }
		void SetElement(VisualElement element);
	}

	public class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer where TElement : VisualElement
	{
		public VisualElementRenderer(Context context) : base(context) { }

		public TElement Element { get; private set; }
		VisualElement IVisualElementRenderer.Element => Element;

		public void SetElement(VisualElement element)
		{
			var anterior = Element;
			Element = (TElement)element;
			OnElementChanged(new ElementChangedEventArgs<TElement>(anterior, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
	}

	public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
	{
		public ViewRenderer(Context context) : base(context) { }
		public TNativeView Control { get; private set; }
		protected void SetNativeControl(TNativeView control) => Control = control;
	}

	public class EntryRenderer : ViewRenderer<Entry, EditText>
	{
		public EntryRenderer(Context context) : base(context) { }
		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			if (e.NewElement != null && Control == null) SetNativeControl(new EditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class PickerRenderer : ViewRenderer<Picker, EditText>
	{
		public PickerRenderer(Context context) : base(context) { }
		protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
		{
			if (e.NewElement != null && Control == null) SetNativeControl(new EditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
	{
		public DatePickerRenderer(Context context) : base(context) { }

		/// <summary>The dialog shown by the last click on the field.</summary>
		public DatePickerDialog Dialogo { get; private set; }

		protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
		{
			if (e.NewElement != null && Control == null)
			{
				SetNativeControl(new EditText(Context));
				Control.Click += (s, a) => { Dialogo = CreateDatePickerDialog(Element.Date.Year, Element.Date.Month - 1, Element.Date.Day); Dialogo.Show(); };
			}
			base.OnElementChanged(e);
		}

		protected virtual DatePickerDialog CreateDatePickerDialog(int year, int month, int day) => new DatePickerDialog(Context, year, month, day);
	}
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	/// <summary>Answers the navigation page's push and pop requests, then shows the new top page.</summary>
	public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
	{
		public NavigationPageRenderer(Context context) : base(context) { }

		Page mostrada;

		protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement is INavigationPageController controle)
			{
				mostrada = e.NewElement.CurrentPage;
				controle.PushRequested += (s, a) => a.Task = Mostrar(OnPushAsync(a.Page, a.Animated));
				controle.PopRequested += (s, a) => a.Task = Mostrar(OnPopViewAsync(a.Page, a.Animated));
				controle.PopToRootRequested += (s, a) => a.Task = Mostrar(OnPopToRootAsync(a.Page, a.Animated));
			}
		}

		async Task<bool> Mostrar(Task<bool> navegacao)
		{
			var feito = await navegacao;
			// The stack has changed once the request's task ends; the page then on top appears.
			FilaPrincipal.Postar(() =>
			{
				if (Element.CurrentPage == mostrada) return;
				((IPageController)mostrada)?.SendDisappearing();
				mostrada = Element.CurrentPage;
				((IPageController)mostrada)?.SendAppearing();
				Hospedeiro.Renderizar();
			});
			return feito;
		}

		protected virtual Task<bool> OnPushAsync(Page view, bool animated) => Task.FromResult(true);
		protected virtual Task<bool> OnPopViewAsync(Page page, bool animated) => Task.FromResult(true);
		protected virtual Task<bool> OnPopToRootAsync(Page page, bool animated) => Task.FromResult(true);
	}
}
