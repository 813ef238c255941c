// Stand-in for Rg.Plugins.Popup: the platform entry points the Android head calls.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// Nada a preparar: a pilha de popups não depende da atividade.
        /// </summary>
        public static void Init(object context)
        {
        }

        /// <summary>
        /// True quando há popup na tela (quem chama decide como fechá-lo); sem popup, chama
        /// backPressedHandler e devolve false.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            if (PopupNavigation.Instance.PopupStack.Any())
                return true;
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
