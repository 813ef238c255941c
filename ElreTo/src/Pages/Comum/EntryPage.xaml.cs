/*
 * Shows a popup asking for one line of text, with a configurable title, keyboard and password
 * masking. Callers push it, await PopupClosedTask, then read Confirmado and Result; the buttons
 * set those before completing the task, and OnDisappearing completes it as a fallback.
 */
using System;
using System.Threading.Tasks;
using ElreTo.Utils;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Comum
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryPage : PopupPage
    {
        /// <summary>
        /// Completes with true on both confirm and cancel; read Confirmado for the outcome.
        /// The back button completes it too, with Confirmado false.
        /// </summary>
        public Task PopupClosedTask => TaskCompletionSource.Task;
        private TaskCompletionSource<bool> TaskCompletionSource { get; set; } = new TaskCompletionSource<bool>();
        internal bool Confirmado { get; set; }
        internal string Result { get; set; } = string.Empty;


        public EntryPage(Keyboard tipoteclado, string titulo = "ElreTo - Mobile", string text = "", bool isPassword = false)
        {
            // Tapping outside does not dismiss the popup, so it closes only through the buttons or
            // the back button.
            CloseWhenBackgroundIsClicked = false;

            InitializeComponent();

            Logger.AberturaPagina(nameof(EntryPage));

            entry.Focus();
            entry.Text = text;
            lblTitulo.Text = titulo;
            entry.Keyboard = tipoteclado;
            entry.IsPassword = isPassword;
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            // When the placeholder is a custom hint rather than the default text, a blank entry
            // returns that hint as Result; with the default placeholder the raw text is returned.
            if (!entry.Placeholder.Contains("Digite aqui..."))
            {
                if (string.IsNullOrWhiteSpace(entry.Text) || string.IsNullOrEmpty(entry.Text))
                {
                    Result = entry.Placeholder;
                }
                else
                {
                    Result = entry.Text;
                }
            }
            else
            {
                Result = entry.Text;
            }
          
            // Confirmado is set before the task completes so that awaiting callers see it.
            Confirmado = true;
            // TrySetResult ignores later calls, so the OnDisappearing call that follows this
            // removal does nothing.
            TaskCompletionSource.TrySetResult(true);
            await Navigation.RemovePopupPageAsync(this);
        }

        private async void BtnNao_Clicked(object sender, EventArgs e)
        {
            Confirmado = false;
            TaskCompletionSource.TrySetResult(true);
            await Navigation.RemovePopupPageAsync(this);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Closed by the back button: Confirmado stays false.
            TaskCompletionSource.TrySetResult(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            entry.Focus();
            entry.CursorPosition = 1;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Caps the frame at 450 units on wide screens, so 600 becomes 450; narrower frames
            // keep their layout width.
            if (FrmLayout.Width > 450)
            {
                FrmLayout.WidthRequest = 450;
            }
        }
    }
}
