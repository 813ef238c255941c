/*
 * Replaces the Android renderer for every Xamarin.Forms DatePicker. It tints the native control's
 * background white, and it gives the dialog that opens for picking a date a background drawn from
 * an app drawable.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Content;
using Android.App;
using ElreTo.Droid.Renderers;
using Android.Content.Res;

[assembly: ExportRenderer(typeof(DatePicker), typeof(CustomDatePickerRenderer))]
namespace ElreTo.Droid.Renderers
{
	public class CustomDatePickerRenderer : DatePickerRenderer
	{
		public CustomDatePickerRenderer(Context context) : base(context)
		{

		}
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
		{
			base.OnElementChanged(e);

			// OnElementChanged also runs when the element is detached, and then NewElement is
			// null. The native control may not exist yet either, so styling is skipped in both
			// cases.
			if (base.Control == null || e.NewElement == null) { return; }

			Xamarin.Forms.Page page = null;
			for (Element parent = e.NewElement.Parent; parent != null; parent = parent.Parent)
			{
				if (parent is Page)
				{
					page = (Page)parent;
					break;
				}
			}

			// The tint colors the native view's background drawable, such as its underline. The
			// text color is left as it is.
			Control.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.White);
		}

		protected override DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
		{
			var dialog = base.CreateDatePickerDialog(year, month, day);

			// This only changes the dialog window's background. The date values passed in reach
			// the base dialog as they are.
			dialog.Window.SetBackgroundDrawableResource(Resource.Drawable.dialog_background);

			return dialog;
		}
	}
}
