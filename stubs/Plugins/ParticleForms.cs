// Stands in for Particle.Forms (ParticleCanvas): the confetti view of the premium-upgraded popup. The console
// screen draws no particles; the canvas keeps whether it is running.
using Xamarin.Forms;

namespace Particle.Forms
{
    public class ParticleCanvas : View
    {
        public static readonly BindableProperty IsRunningProperty =
            BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ParticleCanvas), false);

        public bool IsRunning
        {
            get => (bool)GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }
    }
}
