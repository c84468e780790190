/*
 * An indeterminate progress bar that starts collapsed and invisible and builds its inner moving
 * box only once layout has given it a real width and height. Sizing and IsEnabled changes both
 * arrive through the same PropertyChanged handler. IsEnabled changes are ignored until
 * initialization, and initialization then applies whatever IsEnabled holds at that moment. ShowBar
 * starts a repeating 1200 ms cycle in which the box grows to two thirds of the bar while sliding
 * from the left edge to the right edge. HideBar fades and shrinks the bar back to zero height.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Maui.Views.CustomComponents;

/// <summary>
/// This is a custom component that wraps Microsoft.Maui.Controls.StackLayout,
/// </summary>
[SuppressMessage("Design", "MA0048:File name must match type name", Justification = "This class is shared between multiple projects")]
[SuppressMessage("Sonar", "S101:Types should be named in PascalCase", Justification = "These classes are similar and shared to other projects.")]
internal class ActivityIndicatorBar : StackLayout
{
    /// <summary>
    /// The moving box inside the bar. It stays null until the first valid sizing, and every
    /// animation callback dereferences it, so no animation may start before initialization.
    /// </summary>
    private BoxView? _progressBox;
    private double _componentWidth;
    private double _componentHeight;
    private double _progressMaxWidth;
    private double _progressInitialX;
    private double _progressFinalX;
    /// <summary>
    /// Set once, after the box is added. It stops later Width or Height changes from adding a
    /// second box and gates the IsEnabled handling below.
    /// </summary>
    private bool _isInitialized = false;

    public ActivityIndicatorBar()
    {
        // Hidden and zero height until ShowBar animates opacity and height up to the measured
        // values.
        Opacity = 0;
        HeightRequest = 0;
        BackgroundColor = (Color)Application.Current!.Resources["AccentLight"];

        PropertyChanged += StackLayoutPropertyChanged;
    }

    private void StackLayoutPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Width and Height are not available immediately after the view is created
        // so we need to listen for the properties to be set
        // and then set the progress bar to the correct size
        if (!_isInitialized && (e.PropertyName.Equals("Width", StringComparison.Ordinal) || e.PropertyName.Equals("Height", StringComparison.Ordinal)))
        {
            ActivityIndicatorBar stackLayout = (sender as ActivityIndicatorBar)!;
            _componentWidth = stackLayout.Width;
            _componentHeight = stackLayout.Height;

            // Unmeasured views report -1, so this waits until both sizes are known. For example, a
            // Width event with width 360 and height -1 is skipped, and the next Height event with
            // height 4 initializes the bar.
            if (_componentWidth > -1 && _componentHeight > -1)
            {
                _progressBox = new BoxView()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = 0,
                    HeightRequest = _componentHeight,
                    BackgroundColor = (Color)Application.Current!.Resources["AccentDark"],
                    TranslationX = 0,
                };

                Children.Add(_progressBox);

                // The widest the moving box may grow; a 300-wide bar gives 200.
                _progressMaxWidth = (_componentWidth / 3) * 2;
                _progressInitialX = 0;
                // The slide ends at the full width, so the box's left edge travels all the way to
                // the right end.
                _progressFinalX = _componentWidth;

                _isInitialized = true;
                // Initialization applies the current state here, since IsEnabled changes before
                // this point were ignored.
                if (IsEnabled)
                {
                    ShowBar();
                }
                else
                {
                    HideBar();
                }
            }

        }

        // When IsEnabled is set to true or false, the progress bar will be shown or hidden
        if (e.PropertyName.Equals("IsEnabled", StringComparison.Ordinal) && _isInitialized)
        {
            // Reached only after initialization, so _progressBox is never null for the animations
            // started here.
            if (IsEnabled)
            {
                ShowBar();
            }
            else
            {
                HideBar();
            }
        }
    }

    void AnimateBar()
    {
        Animation animation = new Animation();
        Animation scrollAnimation = GetScrollAnimation();
        Animation expandAnimation = GetExpandAnimation();

        // Sliding runs from 20% to 100% of each cycle, which is 240 ms to 1200 ms of the 1200 ms
        // length.
        animation.Add(0.2, 1, scrollAnimation);
        // Growing runs over the first half (0 to 600 ms), so the box widens before and while it
        // starts to move.
        animation.Add(0, 0.5, expandAnimation);

        void Callback(double v, bool c)
        {

        }

        // Runs at 16 ms per frame for 1200 ms. The last lambda is the repeat callback: it resets
        // the box to the left edge with zero width and returns true, so the cycle restarts
        // endlessly.
        animation.Commit(this, "infiniteAnimation", 16, 1200, null, Callback, () =>
        {
            _progressBox!.TranslationX = 0;
            _progressBox.WidthRequest = 0;
            // Allows a small delay to ensure all properties are set
            // before the animation is restarted
            Task.Delay(50).ConfigureAwait(true);
            return true;
        });
    }

    Animation GetScrollAnimation()
    {
        void ScrollOnCallback(double v)
        {
            // Prevent the animation from scrolling past the end of the bar
            if (v > _componentWidth)
            {
                // Keeps the left edge from passing the bar's right end.
                v = _componentWidth;
            }

            // Prevent the progress box from expanding past the end of the bar
            if (_progressBox!.TranslationX + _progressBox!.WidthRequest >= _componentWidth)
            {
                // Near the end, the width is trimmed so the right edge stays on the bar. With
                // width 300, X 250 and width 80, the width becomes 50.
                _progressBox.WidthRequest = _componentWidth - _progressBox.TranslationX;
            }

            _progressBox.TranslationX = v;
        }

        // Drives TranslationX linearly from 0 to the full component width.
        return new Animation(ScrollOnCallback, _progressInitialX, _progressFinalX, Easing.Linear);
    }

    Animation GetExpandAnimation()
    {
        void ExpandOnCallback(double v)
        {
            // Prevent the progress box from expanding past the end of the bar
            if (_progressBox!.TranslationX + v < _componentWidth)
            {
                // Widening is applied only while the right edge stays inside the bar. Once it
                // would overshoot, the width is left for the scroll callback to trim.
                _progressBox.WidthRequest = v;
            }
        }

        return new Animation(ExpandOnCallback, 0, _progressMaxWidth, Easing.Linear);
    }

    void ShowBar()
    {
        // The endless cycle starts before the 200 ms fade-in, so the box is already moving as the
        // bar appears.
        AnimateBar();

        Animation animation = new Animation();
        Animation fadeAnimation = new Animation((v) => Opacity = v, 0, 1, Easing.Linear);
        // Height grows from 0 to the measured height alongside the fade.
        Animation resizeAnimation = new Animation((v) => HeightRequest = v, 0, _componentHeight, Easing.Linear);

        animation.Add(0, 1, fadeAnimation);
        animation.Add(0, 1, resizeAnimation);

        void Callback(double v, bool c)
        {

        }

        // When finished, the exact end values are set and false is returned, so the show animation
        // runs only once.
        animation.Commit(this, "showAnimation", 16, 200, null, Callback, () =>
        {
            Opacity = 1;
            HeightRequest = _componentHeight;
            return false;
        });
    }

    void HideBar()
    {
        Animation animation = new Animation();
        Animation fadeAnimation = new Animation((v) => Opacity = v, 1, 0, Easing.Linear);
        // Mirrors ShowBar, shrinking from the measured height back to 0 over 200 ms.
        Animation resizeAnimation = new Animation((v) => HeightRequest = v, _componentHeight, 0, Easing.Linear);

        animation.Add(0, 1, fadeAnimation);
        animation.Add(0, 1, resizeAnimation);

        void Callback(double v, bool c)
        {

        }

        animation.Commit(this, "hideAnimation", 16, 200, null, Callback, () =>
        {
            // The bar is collapsed only if it is still disabled when the fade ends. If it was
            // re-enabled meanwhile, the state ShowBar set is left alone.
            if (!IsEnabled)
            {
                Opacity = 0;
                HeightRequest = 0;
                this.CancelAnimations();
            }
            return false;
        });
    }
}
