/*
 * Shows and hides Xamarin.Forms views with short opacity and height animations, and is registered
 * as a single shared IAnimationHelper instance. FadeToShowHide fades a view in and schedules a
 * one-shot timer that fades it out later through FadeToHide. The expandable-area and context-menu
 * methods treat the container's IsTabStop flag as the requested state: true opens the area and
 * false closes it. A close only clears and hides the items once the animation ends and the flag is
 * still false.
 */
using System;
using System.Threading.Tasks;

using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.UI.Shared;

using Xamarin.Forms;

using static Nfield.Capi.Client.Forms.UI.AnimationHelper;

namespace Nfield.Capi.Client.Forms.UI
{
    [Binding(typeof(IAnimationHelper), BindingBehavior.Singleton)]
    public class AnimationHelper : IAnimationHelper
    {
        /// <summary>
        /// Seconds FadeToShowHide waits before starting the fade-out; with the value 8 the view
        /// stays shown about 8 seconds plus the 300 ms fade-in.
        /// </summary>
        internal int DefaultAutoHideTimeout = 8;

        public async Task<bool> FadeToShowHide(VisualElement view)
        {
            // The timer callback returns false, so it fires once; the fade-out task is started but
            // not awaited, and this method's result comes only from the fade-in.
            Device.StartTimer(
                TimeSpan.FromSeconds(DefaultAutoHideTimeout),
                () =>
                {
                    FadeToHide(view).ConfigureAwait(false);
                    return false;
                });

            return await FadeToShow(view);
        }

        public async Task<bool> FadeToShow(VisualElement view)
        {
            Ensure.ArgumentNotNull(view, nameof(view));

            // The view is made visible and enabled before fading to opacity 1, otherwise the fade
            // would run on a hidden element.
            view.IsVisible = view.IsEnabled = true;
            return await view.FadeTo(1, 300);
        }

        public async Task<bool> FadeToHide(VisualElement view)
        {
            Ensure.ArgumentNotNull(view, nameof(view));

            // Hiding waits for the fade to finish so the fade can be seen, then turns off
            // visibility and input; the result is always true.
            await view.FadeTo(0, 300);
            view.IsVisible = view.IsEnabled = false;

            return true;
        }

        public void AnimateExpandableArea(StackLayout expandableAreaContainer, Grid expandableAreaItems, double expandableAreaHeight, Action callbackOnShow)
        {
            Ensure.ArgumentNotNull(expandableAreaContainer, nameof(expandableAreaContainer));
            Ensure.ArgumentNotNull(expandableAreaItems, nameof(expandableAreaItems));
            Ensure.ArgumentNotNull(expandableAreaHeight, nameof(expandableAreaHeight));

            var animations = new Xamarin.Forms.Animation();

            Xamarin.Forms.Animation animOpacity;
            Xamarin.Forms.Animation animHeight;

            // IsTabStop is read as the target state: true means open, false means close.
            if (expandableAreaContainer.IsTabStop)
            {
                // The callback runs before the area becomes visible, so the caller can fill the
                // items first.
                callbackOnShow?.Invoke();

                expandableAreaContainer.IsVisible = true;
                expandableAreaItems.IsVisible = true;

                animOpacity = new Xamarin.Forms.Animation(a => expandableAreaContainer.Opacity = a, 0, 1, easing: Easing.SinIn);
                animHeight = new Xamarin.Forms.Animation(a => expandableAreaContainer.HeightRequest = a, 0, expandableAreaHeight, easing: Easing.SinIn);
            }
            else
            {
                animOpacity = new Xamarin.Forms.Animation(a => expandableAreaContainer.Opacity = a, 1, 0, easing: Easing.SinOut);
                // Closing starts from the current rendered Height, so a partly open area shrinks
                // from where it is rather than from the full expandableAreaHeight.
                animHeight = new Xamarin.Forms.Animation(a => expandableAreaContainer.HeightRequest = a, expandableAreaContainer.Height, 0, easing: Easing.SinIn);
            }

            // Both child animations span 0 to 1 of the parent, so opacity and height change
            // together.
            animations.Add(0, 1, animOpacity);
            animations.Add(0, 1, animHeight);

            // Runs at a 16 ms frame rate for 200 ms in total.
            animations.Commit(expandableAreaContainer, "ChildAnimations", 16, 200, finished: (a, b) =>
            {
                // The flag is checked again at the end, so a reopen requested during the close
                // leaves the items in place.
                if (expandableAreaContainer.IsTabStop == false)
                {
                    expandableAreaItems.Children.Clear();
                    expandableAreaItems.IsVisible = false;
                    expandableAreaContainer.IsVisible = false;
                }
            });
        }

        public void AnimateContextMenu(StackLayout contextMenuContainer, StackLayout contextMenuItems, Action callbackOnShow)
        {
            Ensure.ArgumentNotNull(contextMenuContainer, nameof(contextMenuContainer));
            Ensure.ArgumentNotNull(contextMenuItems, nameof(contextMenuItems));

            var animations = new Xamarin.Forms.Animation();

            Xamarin.Forms.Animation animOpacity;

            // Same open/close rule as the expandable area, animating only opacity and leaving the
            // height unchanged.
            if (contextMenuContainer.IsTabStop)
            {
                callbackOnShow?.Invoke();

                contextMenuContainer.IsVisible = true;
                contextMenuItems.IsVisible = true;

                animOpacity = new Xamarin.Forms.Animation(a => contextMenuContainer.Opacity = a, 0, 1, easing: Easing.SinIn);
            }
            else
            {
                animOpacity = new Xamarin.Forms.Animation(a => contextMenuContainer.Opacity = a, 1, 0, easing: Easing.SinOut);
            }

            animations.Add(0, 1, animOpacity);

            animations.Commit(contextMenuContainer, "ChildAnimations", 16, 200, finished: (a, b) =>
            {
                if (contextMenuContainer.IsTabStop == false)
                {
                    contextMenuItems.Children.Clear();
                    contextMenuItems.IsVisible = false;
                    contextMenuContainer.IsVisible = false;
                }
            });
        }
    }
}
