/*
 * Scrolls text that is too wide back and forth like a marquee. When the view gets a width, it
 * stores that width and starts listening for width changes on its first child. When the child
 * becomes wider than the view, a looping 15-second scroll starts. Removing the view from its
 * parent stops the loop, and adding it back starts the loop again if the content still overflows.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Views.CustomComponents
{
    internal class MarqueeScrollView : ScrollView
    {
        public MarqueeScrollView()
        {
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            this.PropertyChanged += this.ScrollChanged;
        }

        private View _content;
        private double _scrollWidth;
        private double _contentWidth;

        private void ScrollChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(this.Width), StringComparison.Ordinal))
            {
                var scrollComponent = sender as MarqueeScrollView;
                this._scrollWidth = scrollComponent.Width;

                // The handler is attached to the content only once, however many times the view's
                // width changes.
                if (this._content is null)
                {
                    this._content = (View)this.Children[0];
                    this._content.PropertyChanged += this.ContentChanged;
                }
            }
        }

        private void ContentChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(this.Width), StringComparison.Ordinal))
            {
                this._contentWidth = this._content.Width;

                // The marquee only starts when the content overflows, for example 500 wide content
                // in a 300 wide view.
                if (this._scrollWidth < this._contentWidth)
                {
                    this.AnimateMarquee();
                }
            }
        }

        private void AnimateMarquee()
        {
            var scrollAnim = new Animation();

            var scrollForwardAnim = new Animation(v => this.ScrollToAsync(v, 0, false).ConfigureAwait(false), 0, this._contentWidth, Easing.Linear);
            var scrollBackwardAnim = new Animation(v => this.ScrollToAsync(v, 0, false).ConfigureAwait(false), this._contentWidth, 0, Easing.Linear);

            // In each 15 s cycle the view holds still for the first 3 s, scrolls forward for 8.25
            // s and then scrolls back to the start for 3.75 s. The repeat callback always returns
            // true, so the loop continues until it is aborted.
            scrollAnim.Add(0.2, 0.75, scrollForwardAnim);
            scrollAnim.Add(0.75, 1, scrollBackwardAnim);

            scrollAnim.Commit(this, "scrollAnimation", 16, 15000, repeat: () =>
            {
                return true;
            });
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null parent means the view was detached, so the named loop is aborted.
            if (this.Parent is null)
            {
                this.AbortAnimation("scrollAnimation");
            }
            else if (this._content != null && this._scrollWidth < this._contentWidth)
            {
                this.AnimateMarquee();
            }
        }
    }
}
