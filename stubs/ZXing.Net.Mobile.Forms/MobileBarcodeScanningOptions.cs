// Stand-in for ZXing.Net.Mobile: the scanning options and the camera resolution choice the app passes.
using System.Collections.Generic;
using ZXing;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public bool AutoRotate { get; set; }
        public bool UseFrontCameraIfAvailable { get; set; }
        public bool TryHarder { get; set; }
        public bool TryInverted { get; set; }
        public bool PureBarcode { get; set; }
        public bool UseCode39ExtendedMode { get; set; }
        public bool DisableAutofocus { get; set; }

        /// <summary>
        /// Vazia lê qualquer formato.
        /// </summary>
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }
}
