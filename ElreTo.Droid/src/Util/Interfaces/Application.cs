/*
 * Implements the shared application interface on Android and registers it with the Xamarin.Forms
 * dependency service. Two of its methods recolor the system bars of the window held by
 * MainActivity.Instance, so that activity must already exist when they are called. The third
 * chooses a camera resolution for the ZXing scanner by matching the screen's aspect ratio.
 */
using Android.Graphics;
using Android.Views;
using ElreTo.Utils.Interfaces;
using System;
using System.Linq;
using ZXing.Mobile;

[assembly: Xamarin.Forms.Dependency(typeof(ElreTo.Droid.Util.Interfaces.Application))]
namespace ElreTo.Droid.Util.Interfaces
{
	public class Application : IApplication
	{
		/// <summary>
		/// Does nothing below Lollipop. Passing exactly #9E9E9E sets the light status bar flag. Any
		/// other color resets visibility to Visible, which clears that flag, and the navigation bar
		/// is then set to the given color.
		/// </summary>
		public void AlterarCorNavBar(Xamarin.Forms.Color corNavBar)
		{
			if (global::Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
			{
				if (corNavBar == Xamarin.Forms.Color.FromHex("#9E9E9E"))
					MainActivity.Instance.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
				else MainActivity.Instance.Window.DecorView.SystemUiVisibility = StatusBarVisibility.Visible;

				MainActivity.Instance.Window.SetNavigationBarColor(Android.Graphics.Color.ParseColor(corNavBar.ToHex()));
			}
		}

		public CameraResolution CameraResolutionSelectorDelegateImplementation(System.Collections.Generic.List<CameraResolution> availableResolutions)
		{
			CameraResolution result = null;

			var aspectTolerance = 0.1;

			double picHeight, picWidth;

			if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation != Xamarin.Essentials.DisplayOrientation.Portrait)
				picWidth = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width;
			else picWidth = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height;

			if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation != Xamarin.Essentials.DisplayOrientation.Portrait)
				picHeight = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height;
			else picHeight = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width;

			// targetRatio is the display's width over height in landscape and its height over
			// width in portrait. For example, a 1080x2340 portrait screen gives 2340 / 1080 ≈
			// 2.17.
			var targetRatio = picWidth / picHeight;

			// Takes the largest-area resolution whose width-to-height ratio lies within 0.1 of the
			// target. With a target of 2.17, 2400x1080 (2.22) passes and 1920x1080 (1.78) does
			// not.
			foreach (var res in availableResolutions.OrderByDescending(res => res.Width * res.Height).Where(r => Math.Abs(((double)r.Width / (double)r.Height) - targetRatio) < aspectTolerance))
			{
				result = res;
				break;
			}

			if (result == null)
			{
				// A second pass uses the inverted ratio. This matches resolutions that are listed
				// with their height larger than their width.
				targetRatio = picHeight / picWidth;

				foreach (var res in availableResolutions.OrderByDescending(res => res.Width * res.Height).Where(r => Math.Abs(((double)r.Width / (double)r.Height) - targetRatio) < aspectTolerance))
				{
					result = res;
					break;
				}
			}
			// When neither pass matches, the largest resolution overall is used. An empty list
			// makes First throw InvalidOperationException.
			return result ?? (result = availableResolutions.OrderByDescending(res => res.Width * res.Height).First());
		}

		public void AtualizarTema()
		{
			// The PrimaryColor resource must be a Xamarin.Forms.Color, or the cast throws. Without
			// that resource, both bars turn black.
			if (Xamarin.Forms.Application.Current.Resources.TryGetValue("PrimaryColor", out object color))
			{
				MainActivity.Instance.Window.SetStatusBarColor(Android.Graphics.Color.ParseColor(((Xamarin.Forms.Color)color).ToHex()));
				MainActivity.Instance.Window.SetNavigationBarColor(Android.Graphics.Color.ParseColor(((Xamarin.Forms.Color)color).ToHex()));
			}
			else
			{
				MainActivity.Instance.Window.SetStatusBarColor(Android.Graphics.Color.Black);
				MainActivity.Instance.Window.SetNavigationBarColor(Android.Graphics.Color.Black);
			}
		}
	}
}
