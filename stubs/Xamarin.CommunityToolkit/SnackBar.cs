// Stand-in for Xamarin.CommunityToolkit: the snackbar. It shows nothing on a screen; each message is
// kept in Exibidas, where the host prints it, and the call completes at once.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public class MessageOptions
    {
        public string Message { get; set; }
        public Color Foreground { get; set; }
        public Font Font { get; set; }
        public Thickness Padding { get; set; }
    }

    public class SnackBarOptions
    {
        public MessageOptions MessageOptions { get; set; } = new MessageOptions();
        public TimeSpan Duration { get; set; }
        public Color BackgroundColor { get; set; }
        public bool IsRtl { get; set; }
        public double CornerRadius { get; set; }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class SnackBarExtensions
    {
        /// <summary>
        /// As mensagens exibidas, da primeira à última.
        /// </summary>
        public static List<string> Exibidas { get; } = new List<string>();

        /// <summary>
        /// Devolve false: o usuário não tocou numa ação, pois não há ação.
        /// </summary>
        public static Task<bool> DisplaySnackBarAsync(this VisualElement visualElement, SnackBarOptions snackBarOptions)
        {
            lock (Exibidas) Exibidas.Add(snackBarOptions.MessageOptions?.Message);
            return Task.FromResult(false);
        }
    }
}
