// Stand-in for Rg.Plugins.Popup: the popup page, shown above the navigation stack by PopupNavigation.
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        /// <summary>
        /// Os valores que o XAML define; aqui o popup aparece e some sem animar.
        /// </summary>
        public ScaleAnimation Animation { get; set; }

        /// <summary>
        /// Um toque no fundo escuro: o hospedeiro chama este método. Retira o popup da pilha quando
        /// OnBackgroundClicked devolve true.
        /// </summary>
        public async void SendBackgroundClick()
        {
            if (OnBackgroundClicked())
                await PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        /// <summary>
        /// O botão voltar fecha o popup, a menos que a subclasse devolva true.
        /// </summary>
        protected override bool OnBackButtonPressed() => false;
    }
}
