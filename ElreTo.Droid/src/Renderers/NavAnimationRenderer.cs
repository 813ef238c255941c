/*
 * Replaces the AppCompat renderer for every NavigationPage. Push, pop and pop-to-root are
 * forwarded to the base renderer with animated forced to false, so page changes run without
 * transition animation whatever value the caller passes.
 */
using System.Threading.Tasks;
using Android.Content;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(ElreTo.Droid.Renderers.NavAnimationRenderer))]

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
