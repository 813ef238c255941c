// Stand-in for Xamarin.CommunityToolkit: ColorTo, the background colour animation the home page runs.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class ColorAnimationExtensions
    {
        /// <summary>
        /// Leva BackgroundColor até color em length ms. Devolve true quando a animação é cancelada.
        /// </summary>
        public static Task<bool> ColorTo(this VisualElement element, Color color, uint length = 250, Easing easing = null)
        {
            var inicio = element.BackgroundColor;
            var fim = new TaskCompletionSource<bool>();
            element.Animate(nameof(ColorTo),
                t => element.BackgroundColor = Color.FromRgba(
                    inicio.R + (color.R - inicio.R) * t,
                    inicio.G + (color.G - inicio.G) * t,
                    inicio.B + (color.B - inicio.B) * t,
                    inicio.A + (color.A - inicio.A) * t),
                16, length, easing, (v, cancelado) => fim.SetResult(cancelado));
            return fim.Task;
        }
    }
}
