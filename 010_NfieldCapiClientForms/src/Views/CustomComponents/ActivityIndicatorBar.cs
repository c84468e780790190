/*
 * Draws an indeterminate progress strip: a dark box that grows and slides across a light bar,
 * looping for as long as the control is enabled. Setup is lazy: the property-changed handler waits
 * for the first real Width or Height and then creates the box. It also records the sizes shared by
 * the animation builders and sets the initialized flag. After that, IsEnabled changes switch
 * between the show path, which starts the looping slide plus a fade-in and grow, and the hide
 * path, which fades and shrinks the bar to nothing.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Views.CustomComponents
{
    internal class ActivityIndicatorBar : StackLayout
    {
        public ActivityIndicatorBar()
        {
            // The bar starts invisible and zero-height, so it takes no space until it is shown.
            this.Opacity = 0;
            this.HeightRequest = 0;
            this.BackgroundColor = (Color)Application.Current.Resources["AccentLight"];
            this.PropertyChanged += this.StackLayoutPropertyChanged;
        }

        private BoxView _progressBox;
        private double _componentWidth;
        private double _componentHeight;
        private double _progressMaxWidth;
        private double _progressInitialX;
        private double _progressFinalX;
        private bool _isInitialized;

        private void StackLayoutPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the first usable Width or Height change builds the box, because the flag set
            // below blocks any later rebuild.
            if (!this._isInitialized)
            {
                if (e.PropertyName.Equals(nameof(this.Width), StringComparison.Ordinal) ||
                    e.PropertyName.Equals(nameof(this.Height), StringComparison.Ordinal))
                {
                    var component = sender as ActivityIndicatorBar;
                    this._componentWidth = component.Width;
                    this._componentHeight = component.Height;

                    // Xamarin reports -1 before layout, so this waits until both sizes are known.
                    if (this._componentWidth > -1 && this._componentHeight > -1)
                    {
                        this._progressBox = new BoxView
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.Start,
                            WidthRequest = 0,
                            HeightRequest = this._componentHeight,
                            BackgroundColor = (Color)Application.Current.Resources["AccentDark"],
                            TranslationX = 0,
                        };

                        this.Children.Add(this._progressBox);

                        // The moving box grows to at most two thirds of the bar, for example 200
                        // for a 300-wide bar.
                        this._progressMaxWidth = (this._componentWidth / 3) * 2;
                        this._progressInitialX = 0;
                        this._progressFinalX = this._componentWidth;

                        this._isInitialized = true;

                        if (this.IsEnabled)
                        {
                            this.ShowBar();
                        }
                        else
                        {
                            this.HideBar();
                        }
                    }
                }
            }

            // Changes to IsEnabled before initialization are ignored here, because the setup
            // branch above reads IsEnabled when it finishes.
            if (e.PropertyName.Equals(nameof(this.IsEnabled), StringComparison.Ordinal))
            {
                if (this._isInitialized)
                {
                    if (this.IsEnabled)
                    {
                        this.ShowBar();
                    }
                    else
                    {
                        this.HideBar();
                    }
                }
            }
        }

        /// <summary>
        /// Each 1200 ms cycle grows the box during its first half (0 to 600 ms) and slides it
        /// during 240 to 1200 ms. The repeat callback puts the box back at the left edge with zero
        /// width and returns true, so the loop runs until it is aborted.
        /// </summary>
        private void AnimateBar()
        {
            var barAnimation = new Animation();

            barAnimation.Add(0.2, 1, this.GetScrollAnimation());
            barAnimation.Add(0, 0.5, this.GetExpandAnimation());

            barAnimation.Commit(this, "infiniteAnimation", 16, 1200, repeat: () =>
            {
                this._progressBox.TranslationX = 0;
                this._progressBox.WidthRequest = 0;

                Task.Delay(50).ConfigureAwait(true);

                return true;
            });
        }

        private Animation GetScrollAnimation()
        {
            var scrollAnimation = new Animation(v =>
            {
                // Clamps the position so the box never starts beyond the right edge.
                if (v > this._componentWidth)
                {
                    v = this._componentWidth;
                }

                // Once the right edge of the box reaches the bar's width, the box is trimmed so it
                // ends exactly at that edge. This makes it look like it is sliding out.
                if (this._progressBox.TranslationX + this._progressBox.WidthRequest >= this._componentWidth)
                {
                    this._progressBox.WidthRequest = this._componentWidth - this._progressBox.TranslationX;
                }

                this._progressBox.TranslationX = v;
            },
            this._progressInitialX,
            this._progressFinalX,
            Easing.Linear);

            return scrollAnimation;
        }

        private Animation GetExpandAnimation()
        {
            var expandAnimation = new Animation(v =>
            {
                // Growth stops as soon as the box would pass the right edge, so the expand step
                // never makes it overflow.
                if (this._progressBox.TranslationX + v < this._componentWidth)
                {
                    this._progressBox.WidthRequest = v;
                }
            },
           0,
           this._progressMaxWidth,
           Easing.Linear);

            return expandAnimation;
        }

        private void ShowBar()
        {
            this.AnimateBar();

            var showAnimation = new Animation();

            var fadeIn = new Animation(v => this.Opacity = v, 0, 1, Easing.Linear);
            var expandHeight = new Animation(v => this.HeightRequest = v, 0, this._componentHeight, Easing.Linear);

            showAnimation.Add(0, 1, fadeIn);
            showAnimation.Add(0, 1, expandHeight);

            // The repeat callback returns false, so it runs once, snaps the bar to full opacity
            // and full height, and then ends the 200 ms animation.
            showAnimation.Commit(this, "showAnimation", 16, 200, finished: (v, c) => { }, repeat: () =>
            {
                this.Opacity = 1;
                this.HeightRequest = this._componentHeight;
                return false;
            });
        }

        private void HideBar()
        {
            var hideAnimation = new Animation();

            var fadeOut = new Animation(v => this.Opacity = v, 1, 0, Easing.Linear);
            var reduceHeight = new Animation(v => this.HeightRequest = v, this._componentHeight, 0, Easing.Linear);

            hideAnimation.Add(0, 1, fadeOut);
            hideAnimation.Add(0, 1, reduceHeight);

            // The callback snaps the bar to zero opacity and zero height and calls
            // CancelAnimations before the animation stops.
            hideAnimation.Commit(this, "hideAnimation", 16, 200, finished: (v, c) => { }, repeat: () =>
            {
                this.Opacity = 0;
                this.HeightRequest = 0;
                this.CancelAnimations();
                return false;
            });
        }
    }
}
