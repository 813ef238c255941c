/*
 * Shows short messages as a white snack bar on a page, with size 16 text in the home page's
 * PrimaryColor. Options builds the settings and Show displays them. tempo is in milliseconds and
 * defaults to 2000.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using static ElreTo.Pages.Home.HomePage;

namespace ElreTo.Utils
{
    class ToastHelper
    {
        internal static void Show(ContentPage page, string mensagem, int tempo = 2000)
        {
            var options = ToastHelper.Options(mensagem, tempo);
            // The returned task is not awaited, so Show returns as soon as the snack bar is
            // requested.
            page.DisplaySnackBarAsync(options);
        }

        internal static SnackBarOptions Options(string mensagem, int tempo = 2000)
        {
            var mensagemOpcoes = new MessageOptions
            {
                Foreground = PrimaryColor,
                Font = Font.SystemFontOfSize(16),
                Message = mensagem,
                Padding = 5
            };

            var options = new SnackBarOptions
            {
                MessageOptions = mensagemOpcoes,
                Duration = System.TimeSpan.FromMilliseconds(tempo),
                BackgroundColor = Color.White,
                IsRtl = false,
                CornerRadius = 10
            };
            return options;
        }
    }
}
