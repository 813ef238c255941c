/*
 * Replaces the Android renderer for every Xamarin.Forms Entry. It picks the underline tint and
 * link text color from the popup stack at the moment the native control is set up: near-black
 * while an EntryPage popup is open, and white otherwise.
 */
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using ElreTo.Droid.Renderers;
using ElreTo.Pages.Comum;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(Entry), typeof(EntryCustomRenderer))]
namespace ElreTo.Droid.Renderers
{
	class EntryCustomRenderer : EntryRenderer
	{
		public EntryCustomRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);

			if (Control == null || e.NewElement == null) return;

			// The stack is checked only here, when the element changes. An Entry whose renderer
			// was set up before an EntryPage popup opened keeps its white colors.
			if (PopupNavigation.Instance.PopupStack.Any(c => c.GetType() == typeof(EntryPage)))
			{
				Control.BackgroundTintList = ColorStateList.ValueOf(Color.Rgb(26, 26, 26));
				Control.SetLinkTextColor(ColorStateList.ValueOf(Color.Rgb(26, 26, 26)));
			}
			else
			{
				Control.BackgroundTintList = ColorStateList.ValueOf(Color.White);
				Control.SetLinkTextColor(ColorStateList.ValueOf(Color.White));
			}

		}
	}
}
