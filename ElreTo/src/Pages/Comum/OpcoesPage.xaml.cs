/*
 * Shows a popup list of options and lets a caller await `PopupClosedTask`, then read the tapped
 * option from `Selecionado`. The item tap, background tap, disappearing and downward-swipe paths
 * all complete the same TaskCompletionSource with TrySetResult, so the first close wins and later
 * calls do nothing. `Selecionado` is assigned only by the item tap, before the task completes, so
 * after any other close it stays null.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Comum
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpcoesPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public class Opcoes
        {
            public string Descricao { get; set; }
            public string Icone;
            /// <summary>
            /// Treats `Icone` as a key into the application resources and yields that entry as a
            /// string, or null if the entry is not a string; an empty or null `Icone` yields an
            /// empty string.
            /// </summary>
            public string IconeExibicao { get { if (!string.IsNullOrEmpty(Icone)) return Application.Current.Resources[Icone] as string; else return string.Empty; } }
        }

        /// <summary>
        /// The bool result carries no meaning; callers only await completion.
        /// </summary>
        public Task PopupClosedTask => TaskCompletionSource.Task;

        internal Opcoes Selecionado { get; set; }
        private TaskCompletionSource<bool> TaskCompletionSource { get; set; } = new TaskCompletionSource<bool>();
       
        private double Verticaltransition { get; set; }

        public OpcoesPage(List<Opcoes> items)
        {
            CloseWhenBackgroundIsClicked = true;
            InitializeComponent();
            Utils.Logger.AberturaPagina("OpcoesPage");
            listview.ItemsSource = items;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The back button closes the sheet without any of the paths below.
            TaskCompletionSource.TrySetResult(true);
        }

        protected override bool OnBackgroundClicked()
        {
            TaskCompletionSource.TrySetResult(true);
            return base.OnBackgroundClicked();
        }

        private void Button_Clicked(object sender,EventArgs e)
        {
            // Each tappable Frame is bound to its row's `Opcoes` item, and it is stored before
            // completing the task so an awaiting caller can already read it.
            Selecionado = (sender as Frame).BindingContext as Opcoes;
            TaskCompletionSource.TrySetResult(true);
            Navigation.RemovePopupPageAsync(this, true);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (FrmLayout.Width > 650)
            {
                FrmLayout.WidthRequest = 650;
            }
            else
            {
                FrmLayout.WidthRequest = 650;
            }
        }

        /// <summary>
        /// Drags move the sheet down, and on release a drag of more than 75 units dismisses it.
        /// </summary>
        private async void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Running:
              
                    // Upward drags are ignored, so the sheet never moves above its resting place.
                    if (e.TotalY > 0)
                    {
                        await frmView.TranslateTo(0, e.TotalY, 250);

                        Verticaltransition = e.TotalY;
                    }

                    break;

                case GestureStatus.Completed:

                    if (Verticaltransition > 75)
                    {
                        // Slides the sheet 200 units down before it is removed from the stack.
                        await frmView.TranslateTo(0, 200, 100);

                        // Skips the pop when the popup stack is already empty.
                        if (PopupNavigation.Instance.PopupStack.Any())
                        {
                            TaskCompletionSource.TrySetResult(true);

                            await PopupNavigation.Instance.PopAsync();
                        }
                    }

                    else
                    {
                        await frmView.TranslateTo(0, e.TotalY, 250);
                    }

                    break;
            }
        }
    }
}
