// Stands in for Rg.Plugins.Popup.Animations.ScaleAnimation and MoveAnimationOptions, set in the popups' XAML.
// There is no screen to draw frames on, so the content goes straight to its shown or hidden state.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;

        public void Preparing(View content, PopupPage page)
        {
            if (content != null)
                content.Scale = ScaleIn;
        }

        public void Disposing(View content, PopupPage page)
        {
            if (content != null)
                content.Scale = 1;
        }

        /// <summary>
        /// Scale jumps straight to 1 and the returned task is already complete. DurationIn,
        /// EasingIn, PositionIn and HasBackgroundAnimation are never read, whereas
        /// Rg.Plugins.Popup's ScaleAnimation animates the content over those settings.
        /// </summary>
        public Task Appearing(View content, PopupPage page)
        {
            if (content != null)
                content.Scale = 1;
            return Task.CompletedTask;
        }

        public Task Disappearing(View content, PopupPage page)
        {
            if (content != null)
                content.Scale = ScaleOut;
            return Task.CompletedTask;
        }
    }
}
