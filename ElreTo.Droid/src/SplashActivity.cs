/*
 * Launcher screen shown with the splash theme. OnCreate initializes Xamarin.Forms, and each resume
 * starts MainActivity. NoHistory drops this activity from the back stack once it is left.
 */
#pragma warning disable IDE0060, CS4014

using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace ElreTo.Droid
{
	#region splashActivity
	[Activity(Label = "ElreTo - Mobile", Icon = "@drawable/icon", Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
	public class SplashActivity : Activity
	{
		public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
		{
			base.OnCreate(savedInstanceState, persistentState);

			Xamarin.Forms.Forms.Init(this, savedInstanceState);
		}

		protected override void OnResume()
		{
			base.OnResume();
			StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
		}

		/// <summary>
		/// The empty body swallows the back button, so the splash cannot be dismissed while it is
		/// showing.
		/// </summary>
		[Obsolete]
		public override void OnBackPressed()
		{
		}
	}
	#endregion
}
