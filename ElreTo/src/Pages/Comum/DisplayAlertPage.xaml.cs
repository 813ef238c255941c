/*
 * Shows a popup alert with a title, an optional message, an OK button, an optional second button
 * and an optional coloured icon picked by alert level. Callers await PopupClosedTask, then read
 * Confirmado to learn whether the OK button closed it. Both button handlers and OnDisappearing
 * complete the same TaskCompletionSource through TrySetResult, so the first to run sets the result
 * and later calls do nothing.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Comum
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayAlertPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// The task always completes with true; the user's choice is carried by Confirmado, not by
        /// the task result.
        /// </summary>
        private TaskCompletionSource<bool> TaskCompletionSource { get; set; } = new TaskCompletionSource<bool>();
        public Task PopupClosedTask => TaskCompletionSource.Task;
        /// <summary>
        /// Stays false unless BtnOk is pressed, so closing the popup any other way reads as not
        /// confirmed.
        /// </summary>
        internal bool Confirmado { get; set; }

        AlertLevel TipoAlerta { get; set; }
        public DisplayAlertPage(string mensagem,
                                string titulo = "ElreTo - Mobile",
                                string btnSimTxt = "Ok",
                                string btnNaoTxt = "",
                                AlertLevel tipoAlerta = AlertLevel.None)
        {
            InitializeComponent();
            Utils.Logger.AberturaPagina("DisplayAlertPage");

            lblTitulo.Text = titulo;
            lblMensagem.Text = mensagem;

            // The second button is hidden by default and shown only when btnNaoTxt is non-empty,
            // so the default arguments give a single-button alert.
            BtnNao.IsVisible = false;
            TipoAlerta = tipoAlerta;

            BtnOk.Text = btnSimTxt;

            if (!string.IsNullOrEmpty(btnNaoTxt))
            {
                BtnNao.IsVisible = true;
                BtnNao.Text = btnNaoTxt;
            }

            // Hides the message's scroll area when the message is null or empty, so a title-only
            // alert keeps no blank space.
            if (string.IsNullOrEmpty(lblMensagem.Text))
                ScvMensagem.IsVisible = false;


            switch (TipoAlerta)
            {
                // None collapses the icon row to zero height and gives the message row all
                // remaining space through star sizing. Every other level uses an 80-unit row and a
                // size-96 glyph read from the application resources under its own key and colour.
                case AlertLevel.None:
                    gridIcone.Height = new GridLength(0);
                    gridMsg.Height = new GridLength(1, GridUnitType.Star);
                    lblTitulo.Margin = new Thickness(0, 0, 0, 10);
                    break;
                case AlertLevel.Ok:
                    gridIcone.Height = new GridLength(80);
                    ImgIcon.Source = new FontImageSource
                    {
                        FontFamily = "icons",
                        Glyph = Application.Current.Resources["msg_ok"] as string,
                        Size = 96,
                        Color = Color.FromHex("#20cf4e")
                    };
                    FrmIcon.IsVisible = true;
                    break;
                case AlertLevel.Warning:
                    gridIcone.Height = new GridLength(80);
                    ImgIcon.Source = new FontImageSource
                    {
                        FontFamily = "icons",
                        Glyph = Application.Current.Resources["msg_warning"] as string,
                        Size = 96,
                        Color = Color.FromHex("#ff8e3a")
                    };
                    FrmIcon.IsVisible = true;
                    break;
                case AlertLevel.Error:
                    gridIcone.Height = new GridLength(80);
                    ImgIcon.Source = new FontImageSource
                    {
                        FontFamily = "icons",
                        Glyph = Application.Current.Resources["msg_error"] as string,
                        Size = 96,
                        Color = Color.FromHex("#d92500")
                    };
                    FrmIcon.IsVisible = true;
                    break;
                case AlertLevel.Question:
                    gridIcone.Height = new GridLength(80);
                    ImgIcon.Source = new FontImageSource
                    {
                        FontFamily = "icons",
                        Glyph = Application.Current.Resources["msg_question"] as string,
                        Size = 96,
                        Color = Color.FromHex("#0095ff")
                    };
                    FrmIcon.IsVisible = true;
                    break;
            }
        }


        private void BtnOk_Clicked(object sender, EventArgs e)
        {
            Confirmado = true;
            // The task is completed before the removal starts, so awaiting callers resume even
            // though the removal is not awaited here.
            TaskCompletionSource.TrySetResult(true);
            Navigation.RemovePopupPageAsync(this);
        }

        private void BtnNao_Clicked(object sender, EventArgs e)
        {
            Confirmado = false;
            TaskCompletionSource.TrySetResult(true);
            Navigation.RemovePopupPageAsync(this);
        }

        /// <summary>
        /// Because the method is async void, the empty catch keeps any exception from the base call
        /// or the removal from escaping to the synchronization context.
        /// </summary>
        protected override async void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                // Completes the task for closes not made through either button, so callers
                // awaiting PopupClosedTask are not left waiting.
                TaskCompletionSource.TrySetResult(true);
                await this.Navigation.RemovePopupPageAsync(this);
            }
            catch
            {

            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Caps the frame width on wide screens. For example, a frame laid out at 600 gets a
            // width request of 450, while one at 400 keeps its layout width.
            if (FrmLayout.Width > 450)
                FrmLayout.WidthRequest = 450;
        }
    }
}
