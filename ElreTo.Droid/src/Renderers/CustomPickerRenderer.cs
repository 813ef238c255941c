/*
 * Replaces the Android renderer for every Xamarin.Forms Picker. Once the native control exists and
 * an element is attached, it tints the control's background drawable white.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using ElreTo.Droid.Renderers;
using Android.Content.Res;

[assembly: ExportRenderer(typeof(Picker), typeof(CustomPickerRenderer))]
namespace ElreTo.Droid.Renderers
{
	public class CustomPickerRenderer : PickerRenderer
	{
		public CustomPickerRenderer(Android.Content.Context context) : base(context)
		{

		}
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
		{
			base.OnElementChanged(e);

			if (base.Control == null || e.NewElement == null) { return; }

			Control.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.White);
		}
	}
}
