// Stand-in for ZXing.Net.Mobile.Forms: the camera view. The host delivers what the camera reads
// through RaiseScanResult; the view passes it on while scanning, for the formats the options allow.
using ZXing.Mobile;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsTorchOn { get; private set; }

        public void ToggleTorch() => IsTorchOn = !IsTorchOn;

        /// <summary>
        /// Uma leitura da câmera. Devolve false quando a view não está lendo ou o formato não está
        /// entre os PossibleFormats das opções.
        /// </summary>
        public bool RaiseScanResult(Result result)
        {
            var formatos = Options?.PossibleFormats;
            if (!IsScanning || (formatos != null && formatos.Count > 0 && !formatos.Contains(result.BarcodeFormat)))
                return false;
            OnScanResult?.Invoke(result);
            return true;
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        /// <summary>
        /// Nada a preparar: a câmera é o hospedeiro.
        /// </summary>
        public static void Init()
        {
        }
    }
}
