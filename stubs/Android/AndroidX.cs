// Stand-in for the Android host: AndroidX (AppCompat's night mode, the file provider).
namespace AndroidX.AppCompat.App
{
	public class AppCompatDelegate
	{
		public const int ModeNightNo = 1;
		public const int ModeNightYes = 2;
		public int LocalNightMode { get; private set; } = -1;
		public void SetLocalNightMode(int mode) => LocalNightMode = mode;
	}

	public class AppCompatActivity : Android.App.Activity
	{
		public AppCompatDelegate Delegate { get; } = new AppCompatDelegate();
	}
}

namespace AndroidX.Core.Content
{
	public static class FileProvider
	{
		/// <summary>content://authority/path: the file's path under the provider.</summary>
		public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file) =>
			Android.Net.Uri.Parse("content://" + authority + "/" + System.IO.Path.GetFileName(file.AbsolutePath));
	}
}
