/*
 * Animates the opening and closing of a quota tree node's children panel. It works out a target
 * height from the node's expanded descendants, then runs a height animation toward it, plus a fade
 * for non-parent nodes. The height last reached is stored on the content view, so repeat calls
 * with an unchanged height do nothing.
 */
using System.Collections.ObjectModel;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Forms.Models;
using Serilog;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Views.QuotaOld
{
    [Binding(typeof(IQuotaOldAnimationHelper), Behavior = BindingBehavior.Singleton)]
    public class QuotaOldAnimationHelper : IQuotaOldAnimationHelper
    {
        /// <summary>
        /// Set on every call of the four-argument overload and read by the completion callback, so
        /// it holds the logger of the most recent call.
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// Treats the node as a non-parent, so the panel fades and may be hidden at the end.
        /// </summary>
        public void AnimateChildrenStack(
            ILogger logger, QuotaOldTreeNodeContentView contentView, double itemHeight)
        {
            AnimateChildrenStack(logger, contentView, itemHeight, false);
        }

        public void AnimateChildrenStack(
            ILogger logger, QuotaOldTreeNodeContentView contentView, double itemHeight, bool isParent)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(contentView, "contentView");
            Ensure.ArgumentNotNull(itemHeight, "itemHeight");

            var treeNodeData = contentView._treeNodeData;
            var childrenStackLayout = contentView.ChildrenStackLayout;
            Ensure.ArgumentNotNull(childrenStackLayout, "childrenStackLayout");

            _logger = logger;

            // Calculate StackLayout Height
            var height = CalculateChildrenStackHeight(
                treeNodeData.Children, itemHeight, childrenStackLayout.IsTabStop);

            // Only animate if:
            // -height is not negative
            // -height has changed
            if (height >= 0 && contentView._childrenCurrentHeight != height)
            {
                _logger.Debug("Start ChildrenStack Animation");

                var parentAnimation = new Animation();

                var currentHeight = contentView._childrenCurrentHeight;
                // The new height is saved before the animation runs, so a second call with the
                // same target is skipped even while this animation is still playing.
                contentView._childrenCurrentHeight = height;

                // Going from 0 to 120 sets show to true, so opacity runs from 0 to 1; a collapse
                // runs it from 1 to 0.
                var show = currentHeight < height;

                var first = 1;
                var second = 0;

                if (show)
                {
                    first = 0;
                    second = 1;

                    // Reset height if item needs to expand
                    if (!isParent)
                    {
                        childrenStackLayout.HeightRequest = 0;
                        childrenStackLayout.IsVisible = true;
                    }
                }

                var opacityAnimation = new Animation(
                    v => childrenStackLayout.Opacity = v, first, second, Easing.SinIn);

                var heightAnimation = new Animation(
                    v => childrenStackLayout.HeightRequest = v,
                    currentHeight, height, Easing.SinIn);

                // Opacity animation is not used for parents
                if (!isParent)
                {
                    parentAnimation.Add(0, 1, opacityAnimation);
                }
                parentAnimation.Add(0, 1, heightAnimation);

                // Frames come every 16 ms over 300 ms, about nineteen updates, under the name
                // ChildAnimations on contentView.
                parentAnimation.Commit(
                    contentView, // animation owner
                    "ChildAnimations", // animation name
                    16, // rate in milliseconds
                    300, //length in milliseconds
                    null, //easing function
                    (v, c) => { // callback
                        _logger.Debug("Finish ChildrenStack Animation");

                        // If we are not parent we need to hide
                        if (!isParent && !show && !c)
                        {
                            // The panel is hidden only after a collapse that finished without
                            // being cancelled.
                            childrenStackLayout.IsVisible = false;
                        }
                    });
            }
        }

        // Recursive method to calculate all items opened in the tree
        private double CalculateChildrenStackHeight(
            ObservableCollection<TreeNodeOldItem> children, double itemHeight, bool tapped)
        {
            // Each visible child adds one itemHeight plus, if expanded, its own visible subtree;
            // three children of height 40, one expanded with two, give 200. With tapped false the
            // result is 0.
            var height = 0d;

            if (children != null)
            {
                foreach (var child in children)
                {
                    if (tapped)
                    {
                        height += itemHeight;
                        if (child.Expanded)
                        {
                            height += CalculateChildrenStackHeight(child.Children, itemHeight, tapped);
                        }
                    }
                }
            }
            return height;
        }
    }
}
