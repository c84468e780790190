/*
 * Refreshes a list cell's visuals whenever a ListItem is bound to it. OnBindingContextChanged runs
 * the action, focus-style and warning renderers in that order. It then sets context-menu
 * visibility from whether ContextMenuItems has children, replacing whatever RenderElementActions
 * chose. Styles are attached as dynamic resources by key, so they follow later changes to the
 * resource dictionaries.
 */
using Nfield.Capi.Client.Forms.Enums;
using Nfield.Capi.Client.Forms.Helpers;
using Nfield.Capi.Client.Forms.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.DataTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListItemViewCell : ViewCell
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The cast throws if the binding context is not a ListItem; a null context, as when the
            // cell is reused, leaves the cell as it is.
            var model = (ListItem) this.BindingContext;
            if (model == null)
            {
                return;
            }
            RenderElementActions(model);
            RenderFocusStyle(model);
            RenderWarning(model);

            this.ContextMenuContainer.IsVisible = ContextMenuItems.Children.Count > 0;
        }

        /// <summary>
        /// An item with an expandable area shows the expand button and area instead of the context
        /// menu; the icon shows minus when expanded and plus when collapsed.
        /// </summary>
        private void RenderElementActions(ListItem model)
        {
            if (model.ExpandableAreaObject == null)
            {
                ContextMenuContainer.IsVisible = true;
                ExpandableAreaContainer.IsVisible = false;
                ExpandableButtonContainer.IsVisible = false;
            }
            else
            {
                ContextMenuContainer.IsVisible = false;
                ExpandableAreaContainer.IsVisible = true;
                ExpandableButtonContainer.IsVisible = true;
                ListItemExpandIcon.SetDynamicResource(Image.SourceProperty,
                    model.ExpandableAreaObject.ExpandedFlag
                        ? StylesHelper.ResourceKeyListItemImageMinus
                        : StylesHelper.ResourceKeyListItemImagePlus);
            }

            // The main action button shows for every action type except None.
            MainActionButtonContainer.IsVisible = model.MainActionType != MainActionType.None;
        }

        /// <summary>
        /// The name of each style enum value is used as the resource key. With no focus style, the
        /// styles from the cell's previous binding stay in place.
        /// </summary>
        private void RenderFocusStyle(ListItem model)
        {
            if (model.ListItemFocusStyle != null)
            {
                var containerStyle = model.ListItemFocusStyle.ContainerStyle.ToString();
                StackLayoutContainer.SetDynamicResource(StackLayout.StyleProperty, containerStyle);

                var titleStyle = model.ListItemFocusStyle.TitleStyle.ToString();
                Title.SetDynamicResource(Label.StyleProperty, titleStyle);

                var subtitleStyle = model.ListItemFocusStyle.SubtitleStyle.ToString();
                Subtitle.SetDynamicResource(Label.StyleProperty, subtitleStyle);

                var iconImageStyle = model.ListItemFocusStyle.IconImageStyle.ToString();
                ListItemIconFrameTintedImage.SetDynamicResource(Image.StyleProperty, iconImageStyle);

                var expandableImageStyle = model.ListItemFocusStyle.ExpandableImageStyle.ToString();
                ListItemExpandIcon.SetDynamicResource(Image.StyleProperty, expandableImageStyle);
            }
        }

        private void RenderWarning(ListItem model)
        {
            //clear style if we don't have a focusStyle - happens on first render
            if (model.ListItemFocusStyle == null)
            {
                WarningLabel.SetDynamicResource(Label.StyleProperty, StylesHelper.ResourceKeyListInlineWarningTextLightOnly);
            }

            // For example, 3 escalated warnings show the container with the text "3"; 0 hides the
            // container, though the text still becomes "0".
            var numberOfProblems = model.NumberOfEscalatedWarnings;
            var isVisible = numberOfProblems > 0;
            WarningContainer.IsVisible = isVisible;
            WarningLabel.Text = $"{numberOfProblems}";
        }
    }
}
