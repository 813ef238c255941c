// Stand-in for Rg.Plugins.Popup: the scale animation settings the popups' XAML sets.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }

    /// <summary>
    /// This only holds settings; no animation runs.
    /// </summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}
