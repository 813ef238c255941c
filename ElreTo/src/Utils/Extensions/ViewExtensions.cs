using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElreTo.Utils.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Anima o HeightRequest da view até a altura informada; termina com true quando a animação é cancelada.
        /// </summary>
        public static Task<bool> HeightTo(this VisualElement view, double altura, uint duracao = 250, Easing easing = null)
        {
            var tcs = new TaskCompletionSource<bool>();
            var inicio = view.HeightRequest < 0 ? view.Height : view.HeightRequest;
            new Animation(v => view.HeightRequest = v, inicio, altura, easing ?? Easing.Linear)
                .Commit(view, nameof(HeightTo), 16, duracao, finished: (v, cancelado) => tcs.SetResult(cancelado));
            return tcs.Task;
        }
    }
}
