/*
 * Fades a view in or out over 300 ms, enabling it when shown and disabling it when hidden.
 * FadeToShowHide starts the fade-in now and schedules a one-shot timer that hides the view after
 * DefaultAutoHideTimeout seconds.
 */
using System.Threading.Tasks;
using TordeRia.DependencyInjection;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.UI
{
    [Binding(typeof(IAnimation), Behavior = BindingBehavior.Singleton)]
    public class Animation : IAnimation
    {
        internal int DefaultAutoHideTimeout = 8;

        public Task<bool> FadeToShowHide(VisualElement view)
        {
            Device.StartTimer(System.TimeSpan.FromSeconds(DefaultAutoHideTimeout), () =>
            {
                FadeToHide(view);
                // Returning false stops Device.StartTimer from repeating, so the hide runs once.
                return false;
            });

            return FadeToShow(view);
        }

        public Task<bool> FadeToShow(VisualElement view)
        {
            view.IsEnabled = true;
            return view.FadeTo(1, 300);
        }

        public Task<bool> FadeToHide(VisualElement view)
        {
            view.IsEnabled = false;
            return view.FadeTo(0,300);
        }
    }
}
