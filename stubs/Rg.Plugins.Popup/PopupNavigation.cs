// Stand-in for Rg.Plugins.Popup: the popup stack. A pushed page gets Application.Current as parent
// (so DynamicResource finds the app's resources) and appears; a removed one disappears and leaves.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        private readonly List<PopupPage> pilha = new List<PopupPage>();

        /// <summary>
        /// Uma cópia da pilha, do fundo ao topo: quem a percorre pode retirar páginas no caminho.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (pilha) return pilha.ToList(); }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (pilha) pilha.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            var topo = PopupStack.LastOrDefault();
            return topo == null ? Task.CompletedTask : RemovePageAsync(topo, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in PopupStack.Reverse())
                await RemovePageAsync(page, animate);
        }

        /// <summary>
        /// Uma página que já saiu da pilha (pelo botão voltar, por exemplo) não muda nada.
        /// </summary>
        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (pilha)
                if (!pilha.Remove(page)) return Task.CompletedTask;
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
