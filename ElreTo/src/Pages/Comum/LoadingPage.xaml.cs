/*
 * Shows a modal popup with a loading animation and a caption, and resizes its frame and animation
 * to the container on every layout pass. The caption can be replaced later from any thread through
 * SetMensagem.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElreTo.Utils;
using ElreTo.Pages.Home;

namespace ElreTo.Pages.Comum
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : PopupPage
    {
        public LoadingPage(string text)
        {
            IsEnabled = false;
            // Tapping the background does not close the popup, so it stays up until code removes
            // it.
            CloseWhenBackgroundIsClicked = false;
            InitializeComponent();

            Logger.AberturaPagina("LoadingPage");

            this.lblLoading.Text = text;

            animationIcon.Animation = MensagemHelper.LOADING(HomePage.TertiaryColor);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // In portrait, a container 800 wide gives a 533×800 frame and a 400 icon. At 360 wide
            // it gives a 360 square frame and a 240 icon.
            if (height > width)
            {
                if (StkLoading.Width > 700)
                {
                    FrmLoading.HeightRequest = StkLoading.Width / 1.5;
                    FrmLoading.WidthRequest = StkLoading.Width;

                    animationIcon.HeightRequest = StkLoading.Width / 2;
                    animationIcon.WidthRequest = StkLoading.Width / 2;
                }
                else
                {
                    FrmLoading.HeightRequest = StkLoading.Width;
                    FrmLoading.WidthRequest = StkLoading.Width;

                    animationIcon.HeightRequest = StkLoading.Width / 1.5;
                    animationIcon.WidthRequest = StkLoading.Width / 1.5;
                }
            }
            else
            {
                // In landscape, a container 400 high gives a 200 square frame and a 133 icon.
                FrmLoading.HeightRequest = StkLoading.Height / 2;
                FrmLoading.WidthRequest = StkLoading.Height / 2;

                animationIcon.HeightRequest = StkLoading.Height / 2 / 1.5;
                animationIcon.WidthRequest = StkLoading.Height / 2 / 1.5;
            }
        }

        internal void SetMensagem(string text)
        {
            // UI updates must run on the main thread, so callers on background threads can use
            // this.
            Device.BeginInvokeOnMainThread(() => {
                this.lblLoading.Text = text;
            });
        }
    }
}
