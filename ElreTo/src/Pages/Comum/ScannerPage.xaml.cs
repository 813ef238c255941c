/*
 * Runs a barcode scanner inside a popup and hands back the scanned text through a task that
 * callers can await. When the scan view reports non-empty text, it is stored in Result, Confirmado
 * is set and the task completes. The close button and the page disappearing also complete the
 * task. The close button clears Confirmado, so callers should await PopupClosedTask and then read
 * Confirmado and Result.
 */
using System;
using System.Threading.Tasks;
using ElreTo.Pages.Home;
using ElreTo.Utils;
using Rg.Plugins.Popup.Pages;
using ZXing.Mobile;

namespace ElreTo.Pages.Comum
{
    public partial class ScannerPage : PopupPage
    {
        /// <summary>
        /// Completes only once because every path uses TrySetResult, so the first of scan, close or
        /// disappearance decides when awaiters resume.
        /// </summary>
        public Task PopupClosedTask => TaskCompletionSource.Task;
        private TaskCompletionSource<bool> TaskCompletionSource { get; set; } = new TaskCompletionSource<bool>();
        internal bool Confirmado { get; set; }
        internal string Result { get; set; } = string.Empty;

        public ScannerPage(MobileBarcodeScanningOptions options, string titulo = "Scanner")
        {
            InitializeComponent();

	        this.scanView.OnScanResult += ScanView_OnScanResult;
            Logger.AberturaPagina("ScannerPage");
            lblTitulo.Text = titulo;

            scanView.IsScanning = true;
            scanView.Options = options;
	        // Negative margins stretch the content one unit past the status and navigation bars,
	        // and the two spacer rows get matching heights.
	        stkLayout.Margin = new Xamarin.Forms.Thickness(0, -(App.StatusBarHeight + 1), 0, -(App.NavigationBarHeight + 1));
	        statusBarGrid.Height = new Xamarin.Forms.GridLength(App.StatusBarHeight + 1, Xamarin.Forms.GridUnitType.Absolute);
	        navBarGrid.Height = new Xamarin.Forms.GridLength(App.NavigationBarHeight + 1, Xamarin.Forms.GridUnitType.Absolute);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Treated as portrait unless width exceeds height by at least 100: 400x700 gives
            // 0.2-star side columns, while 800x400 gives 1.5-star columns.
            if ((height + 100) > width)
            {
                gridLeft.Width = new Xamarin.Forms.GridLength(0.2, Xamarin.Forms.GridUnitType.Star);
                gridRight.Width = new Xamarin.Forms.GridLength(0.2, Xamarin.Forms.GridUnitType.Star);
            }
            else
            {
                gridLeft.Width = new Xamarin.Forms.GridLength(1.5, Xamarin.Forms.GridUnitType.Star);
                gridRight.Width = new Xamarin.Forms.GridLength(1.5, Xamarin.Forms.GridUnitType.Star);
            }
        }

        void ScanView_OnScanResult(ZXing.Result resultScan)
        {
            // Empty reads are ignored, so scanning keeps going until real text arrives.
            if (!String.IsNullOrEmpty(resultScan.Text))
            {
                this.Result = resultScan.Text;
                this.Confirmado = true;    
                this.TaskCompletionSource.TrySetResult(true);
                return;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            scanView.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            scanView.IsScanning = false;
            // Completes the task even when the popup is dismissed without a scan, so awaiters
            // resume.
            this.TaskCompletionSource.TrySetResult(true);
        }

        void ButtonFlash_Clicked(object sender, EventArgs e)
        {            
            var flash = Xamarin.Forms.Application.Current.Resources["flash"] as string;

            // With the torch on, this press turns it off and restores the primary background; the
            // else branch swaps the colors. If toggling throws, the button keeps its look.
            if (scanView.IsTorchOn)
            {
                try
                {
                    scanView.ToggleTorch();
                    BtnFlash.BackgroundColor = HomePage.PrimaryColor;
                    BtnFlash.Source = new Xamarin.Forms.FontImageSource { FontFamily = "icons", Glyph = flash, Color = HomePage.PrimaryTextColor, Size = 96 };
                }
                catch (Exception) { }
            }
            else
            {
                try
                {
                    scanView.ToggleTorch();
                    BtnFlash.BackgroundColor = HomePage.PrimaryTextColor;
                    BtnFlash.Source = new Xamarin.Forms.FontImageSource { FontFamily = "icons", Glyph = flash, Color = HomePage.PrimaryColor, Size = 96 };
                }
                catch (Exception) { }
            }
        }

        void ButtonFechar_Clicked(object sender, EventArgs e)
        {
            this.Confirmado = false;
            this.TaskCompletionSource.TrySetResult(true);
            scanView.IsScanning = false;
        }
    }
}
