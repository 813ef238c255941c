// Stand-in for the Android host: Android.Views (window, views) and Android.Widget (text fields).
using System;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
	public enum StatusBarVisibility { Visible = 0, Hidden = 1 }
	[Flags]
	public enum SystemUiFlags { Visible = 0, LightStatusBar = 0x2000 }

	public class View : Java.Lang.Object
	{
		public View() { }
		public View(Context context) => Context = context;
		public Context Context { get; }
		public StatusBarVisibility SystemUiVisibility { get; set; }
		public ColorStateList BackgroundTintList { get; set; }

		public event EventHandler Click;
		public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
	}

	/// <summary>The window keeps the colours set on it.</summary>
	public class Window
	{
		/// <summary>
		/// A plain view with a null Context here; on Android the window creates its decor view,
		/// which belongs to the window's context.
		/// </summary>
		public View DecorView { get; } = new View();
		public Android.Graphics.Color StatusBarColor { get; private set; }
		public Android.Graphics.Color NavigationBarColor { get; private set; }
		public int BackgroundDrawableResource { get; private set; }

		public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
		public void SetNavigationBarColor(Android.Graphics.Color color) => NavigationBarColor = color;
		public void SetBackgroundDrawableResource(int resId) => BackgroundDrawableResource = resId;
	}
}

namespace Android.Widget
{
	public class TextView : Android.Views.View
	{
		public TextView(Context context) : base(context) { }
		public ColorStateList LinkTextColors { get; private set; }
		public void SetLinkTextColor(ColorStateList colors) => LinkTextColors = colors;
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}
}
