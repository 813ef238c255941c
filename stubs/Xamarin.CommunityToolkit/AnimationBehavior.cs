// Stand-in for Xamarin.CommunityToolkit: AnimationBehavior runs its animation on the view each time
// the view is tapped; ScaleAnimation shrinks the view to Scale and brings it back.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    public class ScaleAnimation
    {
        public double Scale { get; set; } = 1.2;
        public uint Duration { get; set; } = 250;
        public Easing Easing { get; set; }

        public async Task Animate(View view)
        {
            await view.ScaleTo(Scale, Duration, Easing);
            await view.ScaleTo(1, Duration, Easing);
        }
    }

    public class AnimationBehavior : Behavior<View>
    {
        public ScaleAnimation AnimationType { get; set; }

        private TapGestureRecognizer toque;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            toque = new TapGestureRecognizer();
            toque.Tapped += async (s, e) => { if (AnimationType != null) await AnimationType.Animate(bindable); };
            bindable.GestureRecognizers.Add(toque);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.GestureRecognizers.Remove(toque);
            base.OnDetachingFrom(bindable);
        }
    }
}
