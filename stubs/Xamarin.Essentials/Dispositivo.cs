// Stand-in for Xamarin.Essentials: vibration, the main display, the clipboard, the main thread and the
// permissions the shared code names. Vibrations are counted and the clipboard keeps its text, so a
// host can see them.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        private static int vibracoes;

        public static int Vibracoes => vibracoes;

        public static void Vibrate() => System.Threading.Interlocked.Increment(ref vibracoes);
    }

    public enum DisplayOrientation { Unknown, Portrait, Landscape }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Orientation = orientation;
        }

        public double Width { get; }
        public double Height { get; }
        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Um telefone em pé de 1080 x 1920 até o hospedeiro dizer outra tela.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920, DisplayOrientation.Portrait);
    }

    public static class Clipboard
    {
        public static string Texto { get; private set; }

        public static Task SetTextAsync(string text)
        {
            Texto = text;
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(System.Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }

    /// <summary>
    /// O código compartilhado só importa esta classe (using static); não pede permissão alguma.
    /// </summary>
    public static class Permissions
    {
    }
}
