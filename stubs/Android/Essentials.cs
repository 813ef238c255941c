// Stand-in for Xamarin.Essentials' Android part: Platform (the rest of Essentials is stubs/Xamarin.Essentials).
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
	public static class Platform
	{
		public static Activity CurrentActivity { get; private set; }

		public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
	}
}
