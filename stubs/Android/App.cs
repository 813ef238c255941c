// Stand-in for the Android host: Android.App (activities, the application context, dialogs).
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public bool Exported { get; set; }
		public Android.Content.PM.LaunchMode LaunchMode { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Activity : Context
	{
		public Window Window { get; } = new Window();
		public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }

		/// <summary>
		/// The base lifecycle callbacks do nothing in this stub; Android's run the activity's own
		/// setup.
		/// </summary>
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		public virtual void OnBackPressed() => Hospedeiro.Fechar(this);
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

		// The host drives the lifecycle as Android does.
		internal void Criar(Bundle bundle) => OnCreate(bundle);
		internal void Retomar() => OnResume();
		internal void Pausar() => OnPause();
	}

	public static class Application
	{
		/// <summary>The application context: intents started from it go to the host.</summary>
		public static Context Context { get; } = new Context();
	}

	public class Dialog
	{
		public Window Window { get; } = new Window();
		public bool IsShowing { get; private set; }
		/// <summary>
		/// Show only sets IsShowing in this stub, whereas Android puts the dialog on screen.
		/// </summary>
		public void Show() => IsShowing = true;
		public void Dismiss() => IsShowing = false;
	}

	public class DatePickerDialog : Dialog
	{
		public DateTime Data { get; }
		public DatePickerDialog(Context context, int year, int monthOfYear, int dayOfMonth) => Data = new DateTime(year, monthOfYear + 1, dayOfMonth);
	}
}
