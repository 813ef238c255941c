#pragma warning disable IDE0060, CS4014

using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(ElreTo.Droid.Renderers.NavAnimationRenderer))]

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
			int sdkVersion = (int)Android.OS.Build.VERSION.SdkInt;
			base.OnResume();
			StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
		}

		[Obsolete]
		public override void OnBackPressed()
		{
		}
	}
	#endregion
}

namespace ElreTo.Droid.Renderers
{
	#region NavAnimationRenderer
	public class NavAnimationRenderer : Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer
	{
		public NavAnimationRenderer(Context context) : base(context)
		{
		}
		protected override Task<bool> OnPushAsync(Xamarin.Forms.Page view, bool animated)
		{
			return base.OnPushAsync(view, false);
		}

		protected override Task<bool> OnPopViewAsync(Xamarin.Forms.Page page, bool animated)
		{
			return base.OnPopViewAsync(page, false);
		}

		protected override Task<bool> OnPopToRootAsync(Xamarin.Forms.Page page, bool animated)
		{
			return base.OnPopToRootAsync(page, false);
		}
	}
	#endregion
}
