using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Maui.Views.CustomComponents;

/// <summary>
/// This is a custom component that applies marquee behavior to its child
/// </summary>
[SuppressMessage("Design", "MA0048:File name must match type name", Justification = "This class is shared between multiple projects")]
[SuppressMessage("Sonar", "S101:Types should be named in PascalCase", Justification = "These classes are similar and shared to other projects.")]
internal class MarqueeScrollView : ScrollView
{
    /// <summary>
    /// Only the first child is tracked; it is captured once, when the scroll view first gets a
    /// width.
    /// </summary>
    private View? _content;
    private double _scrollWidth;
    private double _contentWidth;

    public MarqueeScrollView()
    {
        HorizontalScrollBarVisibility = ScrollBarVisibility.Never;

        PropertyChanged += ScrollChanged;
    }

    private void ScrollChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Width is not available immediately after the view is created
        // so we need to listen for the width property to be set
        // and then set _scrollWidth to the correct value
        if (e.PropertyName.Equals("Width", StringComparison.Ordinal))
        {
            MarqueeScrollView scrollView = (sender as MarqueeScrollView)!;
            _scrollWidth = scrollView.Width;

            // The first child is set as the content of the ScrollView
            // and we need to listen for its size changes
            if (_content == null)
            {
                // Assumes a child already exists when Width is first set; with no children this
                // index throws.
                _content = (View)Content;
                _content.PropertyChanged += ContentChanged;
            }
        }
    }

    private void ContentChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Width is not available immediately after the view is created
        // so we need to listen for the width property to be set
        // and then set _contentWidth to the correct value
        if (e.PropertyName.Equals("Width", StringComparison.Ordinal))
        {
            _contentWidth = _content!.Width;

            // If the content is wider than the current scroll view option,
            // it will animate the content to scroll from left to right
            // If the content is not wider, there is no need to keep it animated
            if (_scrollWidth < _contentWidth)
            {
                AnimateMarquee();
            }
        }
    }

    /// <summary>
    /// A 15 s cycle: idle for the first 20%, scroll toward the content's end until 75%, then scroll
    /// back to the start; returning true repeats it.
    /// </summary>
    void AnimateMarquee()
    {
        Animation animation = new Animation();

        Animation leftAnimation = new Animation(
            (v) => ScrollToAsync(v, 0, false).ConfigureAwait(false),
            0,
            _contentWidth,
            Easing.Linear);

        Animation rightAnimation = new Animation(
            (v) => ScrollToAsync(v, 0, false).ConfigureAwait(false),
            _contentWidth,
            0,
            Easing.Linear);

        animation.Add(0.2, 0.75, leftAnimation);
        animation.Add(0.75, 1, rightAnimation);

        void Callback(double v, bool c)
        {

        }

        // A later content width change commits again under the same name, which replaces the
        // running cycle.
        animation.Commit(this, "scrollAnimation", 16, 15000, null, Callback, () => true);
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();

        // The endless cycle stops when the view is taken out of its page and starts again when
        // it is put back.
        if (Parent == null)
        {
            this.AbortAnimation("scrollAnimation");
        }
        else if (_content != null && _scrollWidth < _contentWidth)
        {
            AnimateMarquee();
        }
    }
}
