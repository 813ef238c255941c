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
        /// Com popup na tela, pergunta ao do topo (OnBackButtonPressed) e o retira da pilha, a menos
        /// que ele impeça, e devolve true; sem popup, chama backPressedHandler e devolve false.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var topo = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (topo != null)
            {
                if (!topo.SendBackButtonPressed())
                    PopupNavigation.Instance.RemovePageAsync(topo);
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
