using System;
using Xamarin.Forms;

namespace ElreTo.Pages.Home.Controls
{
    /// <summary>
    /// Frame que avisa pelo evento Tapped quando é tocado.
    /// </summary>
    public class FrameToque : Frame
    {
        public event EventHandler Tapped;

        public FrameToque()
        {
            var toque = new TapGestureRecognizer();
            toque.Tapped += (sender, e) => Tapped?.Invoke(this, e);
            GestureRecognizers.Add(toque);
        }
    }
}
