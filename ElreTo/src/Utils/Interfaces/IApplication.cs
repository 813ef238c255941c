using System.Collections.Generic;
using ZXing.Mobile;

namespace ElreTo.Utils.Interfaces
{
    /// <summary>
    /// Implementado pela plataforma: cores das barras do sistema e a resolução da câmera.
    /// </summary>
    public interface IApplication
    {
        void AlterarCorNavBar(Xamarin.Forms.Color corNavBar);

        CameraResolution CameraResolutionSelectorDelegateImplementation(List<CameraResolution> availableResolutions);

        void AtualizarTema();
    }
}
