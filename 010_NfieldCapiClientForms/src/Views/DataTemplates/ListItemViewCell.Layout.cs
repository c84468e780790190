/*
 * Builds the card's view tree in code and binds its parts to ListItemData paths.
 */
using System;
using Nfield.Capi.Client.Forms.Converters;
using Nfield.Capi.Client.UI;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Nfield.Capi.Client.Forms.Views.DataTemplates
{
    public partial class ListItemViewCell : ViewCell
    {
        /// <summary>
        /// Resource keys missing from the local dictionary are looked up in
        /// Application.Current.Resources instead.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            resources.Add("isNotNull", new IsNotNull());

            object Resource(string key) =>
                resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];

            Binding Bind(string path, bool notNull = false) =>
                notNull ? new Binding(path, converter: (IValueConverter)Resource("isNotNull")) : new Binding(path);

            DataTrigger Trigger(Type targetType, string path, string value, BindableProperty property, object setterValue)
            {
                var trigger = new DataTrigger(targetType) { Binding = Bind(path), Value = value };
                trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
                return trigger;
            }

            // Card root
            var cardContainer = new StackLayout { Resources = resources, AutomationId = "CardContainer" };
            var cardFrame = new Frame { Style = (Style)Resource("FrameCard") };
            cardFrame.Triggers.Add(Trigger(typeof(Frame), "IsLastItem", "True", View.MarginProperty, Resource("FrameLastListItemMargin")));

            var cardGrid = new Grid();
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var stackLayoutContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                AutomationId = "StackLayoutContainer"
            };
            Grid.SetRow(stackLayoutContainer, 0);

            // Icon, title and context menu button
            var listItemIconFrameContainer = new StackLayout
            {
                AutomationId = "ListItemIconFrameContainer",
                Orientation = StackOrientation.Vertical,
                Opacity = 1d
            };
            listItemIconFrameContainer.Triggers.Add(Trigger(typeof(StackLayout), "ListItemData.IsEnabled", "False", VisualElement.OpacityProperty, 0.5));

            var iconStack = new StackLayout { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
            var listItemIconFrame = new Frame { AutomationId = "ListItemIconFrame", Style = (Style)Resource("FrameIconFocused-Card") };
            listItemIconFrame.SetBinding(VisualElement.IsVisibleProperty, Bind("ListItemData.Image", true));
            var listItemIconFrameTintedImage = new Image { AutomationId = "ListItemIconFrameTintedImage" };
            listItemIconFrameTintedImage.SetBinding(TintImageEffect.TintColorProperty, Bind("ListItemData.ImageTintColor"));
            listItemIconFrameTintedImage.SetBinding(Image.SourceProperty, Bind("ListItemData.Image"));
            listItemIconFrame.Content = listItemIconFrameTintedImage;
            iconStack.Children.Add(listItemIconFrame);
            listItemIconFrameContainer.Children.Add(iconStack);

            var titleStack = new StackLayout { Style = (Style)Resource("StackTitle-Card") };
            var title = new Label { AutomationId = "Title" };
            title.SetBinding(Label.MaxLinesProperty, Bind("ListItemData.TextMaxLines"));
            title.SetBinding(Label.TextProperty, Bind("ListItemData.Title"));
            title.Style = (Style)Resource("LabelTitle-Card");
            title.LineBreakMode = LineBreakMode.TailTruncation;
            titleStack.Children.Add(title);

            var subtitle = new Label { AutomationId = "Subtitle" };
            subtitle.SetBinding(Label.MaxLinesProperty, Bind("ListItemData.TextMaxLines"));
            subtitle.SetBinding(Label.TextProperty, Bind("ListItemData.Subtitle"));
            subtitle.Style = (Style)Resource("LabelSubtitle-Card");
            subtitle.LineBreakMode = LineBreakMode.TailTruncation;
            titleStack.Children.Add(subtitle);
            listItemIconFrameContainer.Children.Add(titleStack);

            var contextMenuButtonStack = new StackLayout { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
            var contextMenuTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            contextMenuTap.Tapped += OnContextMenuClicked;
            contextMenuButtonStack.GestureRecognizers.Add(contextMenuTap);

            var contextMenuButtonIconFrame = new Frame { AutomationId = "ContextMenuButtonIconFrame" };
            contextMenuButtonIconFrame.SetBinding(VisualElement.IsEnabledProperty, Bind("ListItemData.ContextMenuEnabled"));
            contextMenuButtonIconFrame.Opacity = 1d;
            contextMenuButtonIconFrame.Style = (Style)Resource("FrameIconFocused-Card");
            contextMenuButtonIconFrame.SetBinding(VisualElement.IsVisibleProperty, Bind("ListItemData.ContextMenuItems", true));
            contextMenuButtonIconFrame.Triggers.Add(Trigger(typeof(Frame), "ListItemData.ContextMenuExpanded", "False", VisualElement.StyleProperty, Resource("FrameIcon-Card")));
            contextMenuButtonIconFrame.Triggers.Add(Trigger(typeof(Frame), "ListItemData.ContextMenuEnabled", "False", VisualElement.OpacityProperty, 0.5));

            var contextMenuImage = new Image
            {
                AutomationId = "ContextMenuImage",
                Source = "ic_listitem_menu.png",
                Opacity = 1d
            };
            contextMenuImage.Triggers.Add(Trigger(typeof(Image), "ListItemData.ContextMenuEnabled", "False", VisualElement.OpacityProperty, 0.5));
            contextMenuButtonIconFrame.Content = contextMenuImage;
            contextMenuButtonStack.Children.Add(contextMenuButtonIconFrame);
            listItemIconFrameContainer.Children.Add(contextMenuButtonStack);
            stackLayoutContainer.Children.Add(listItemIconFrameContainer);

            // Description
            var descriptionContainer = new StackLayout
            {
                AutomationId = "DescriptionContainer",
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Opacity = 1d
            };
            descriptionContainer.Triggers.Add(Trigger(typeof(StackLayout), "ListItemData.IsEnabled", "False", VisualElement.OpacityProperty, 0.5));

            var descriptionStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            var description = new Label { AutomationId = "Description" };
            description.SetBinding(Label.MaxLinesProperty, Bind("ListItemData.TextMaxLines"));
            description.SetBinding(Label.TextProperty, Bind("ListItemData.Description"));
            description.LineBreakMode = LineBreakMode.TailTruncation;
            description.SetBinding(VisualElement.IsVisibleProperty, Bind("ListItemData.Description", true));
            descriptionStack.Children.Add(description);

            var description2ndLine = new Label { AutomationId = "Description2ndLine" };
            description2ndLine.SetBinding(Label.MaxLinesProperty, Bind("ListItemData.TextMaxLines"));
            description2ndLine.SetBinding(Label.TextProperty, Bind("ListItemData.Description2ndLine"));
            description2ndLine.LineBreakMode = LineBreakMode.TailTruncation;
            description2ndLine.SetBinding(VisualElement.IsVisibleProperty, Bind("ListItemData.Description2ndLine", true));
            descriptionStack.Children.Add(description2ndLine);
            descriptionContainer.Children.Add(descriptionStack);
            stackLayoutContainer.Children.Add(descriptionContainer);

            // Main action, warning and expand button
            var actionsStack = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Center };

            var mainActionButtonContainer = new StackLayout
            {
                AutomationId = "MainActionButtonContainer",
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 1d
            };
            mainActionButtonContainer.SetBinding(VisualElement.IsVisibleProperty, Bind("ListItemData.MainActionButtonText", true));
            mainActionButtonContainer.Triggers.Add(Trigger(typeof(StackLayout), "ListItemData.IsEnabled", "False", VisualElement.OpacityProperty, 0.5));

            var mainActionButton = new Button { AutomationId = "MainActionButton" };
            mainActionButton.Clicked += OnMainActionButtonClicked;
            mainActionButton.SetBinding(VisualElement.IsEnabledProperty, Bind("ListItemData.MainActionButtonEnabled"));
            mainActionButton.Style = (Style)Resource("ButtonPrimary");
            mainActionButton.WidthRequest = (double)Resource("ListItemButtonWidth");
            mainActionButton.SetBinding(Button.TextProperty, Bind("ListItemData.MainActionButtonText"));
            mainActionButton.Triggers.Add(Trigger(typeof(Button), "ListItemData.MainActionButtonEnabled", "False", VisualElement.StyleProperty, Resource("ButtonPrimaryDisabled")));
            mainActionButtonContainer.Children.Add(mainActionButton);
            actionsStack.Children.Add(mainActionButtonContainer);

            var warningContainer = new StackLayout
            {
                AutomationId = "WarningContainer",
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            warningContainer.SetBinding(VisualElement.IsVisibleProperty, Bind("ListItemData.WarningText", true));
            var warningFrame = new Frame { Style = (Style)Resource("FrameWarning") };
            warningFrame.Content = new Label { Style = (Style)Resource("LabelWarning") };
            warningContainer.Children.Add(warningFrame);

            var warningLabel = new Label { AutomationId = "WarningLabel", Style = (Style)Resource("LabelTextWarning") };
            warningLabel.SetBinding(Label.TextProperty, Bind("ListItemData.WarningText"));
            warningContainer.Children.Add(warningLabel);
            actionsStack.Children.Add(warningContainer);

            var expandableButtonContainer = new StackLayout
            {
                AutomationId = "ExpandableButtonContainer",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 1d
            };
            expandableButtonContainer.SetBinding(VisualElement.IsVisibleProperty, Bind("ListItemData.ExpandableAreaItems", true));
            var expandTap = new TapGestureRecognizer();
            expandTap.Tapped += OnExpandButtonClicked;
            expandableButtonContainer.GestureRecognizers.Add(expandTap);

            var expandIconFrame = new Frame { Style = (Style)Resource("FrameIcon-Card") };
            var listItemExpandIcon = new Image { AutomationId = "ListItemExpandIcon" };
            listItemExpandIcon.SetBinding(Image.SourceProperty, Bind("ListItemData.ExpandableButtonImage"));
            expandIconFrame.Content = listItemExpandIcon;
            expandableButtonContainer.Children.Add(expandIconFrame);
            actionsStack.Children.Add(expandableButtonContainer);
            stackLayoutContainer.Children.Add(actionsStack);

            // Expandable area
            var expandableAreaContainer = new StackLayout { AutomationId = "ExpandableAreaContainer" };
            expandableAreaContainer.SetBinding(VisualElement.IsTabStopProperty, Bind("ListItemData.ExpandableAreaExpanded"));
            expandableAreaContainer.Style = (Style)Resource("StackExpandableContainer-Card");

            var expandableAreaStack = new StackLayout();
            var expandableTitleStack = new StackLayout
            {
                Spacing = 0d,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = (double)Resource("ExpandableTitleHeight")
            };
            expandableTitleStack.Children.Add(new BoxView { Style = (Style)Resource("BoxVerticalSeparator") });

            var expandableTitleSubcontainer = new StackLayout { Style = (Style)Resource("StackExpandableSubcontainer-Card") };
            var expandableAreaName = new Label { AutomationId = "ExpandableAreaName" };
            expandableAreaName.SetBinding(Label.TextProperty, Bind("ListItemData.ExpandableAreaTitle"));
            expandableAreaName.LineBreakMode = LineBreakMode.TailTruncation;
            expandableAreaName.VerticalOptions = LayoutOptions.Start;
            expandableTitleSubcontainer.Children.Add(expandableAreaName);
            expandableTitleStack.Children.Add(expandableTitleSubcontainer);
            expandableAreaStack.Children.Add(expandableTitleStack);

            var expandableItemsSubcontainer = new StackLayout { Style = (Style)Resource("StackExpandableSubcontainer-Card") };
            var expandableAreaItems = new Grid { AutomationId = "ExpandableAreaItems" };
            expandableItemsSubcontainer.Children.Add(expandableAreaItems);
            expandableAreaStack.Children.Add(expandableItemsSubcontainer);
            expandableAreaContainer.Children.Add(expandableAreaStack);
            stackLayoutContainer.Children.Add(expandableAreaContainer);
            cardGrid.Children.Add(stackLayoutContainer);

            // Context menu
            var contextMenuContainer = new StackLayout { AutomationId = "ContextMenuContainer", Style = (Style)Resource("MenuContainer-Card") };
            contextMenuContainer.SetBinding(VisualElement.IsTabStopProperty, Bind("ListItemData.ContextMenuExpanded"));
            var contextMenuFrame = new Frame { Style = (Style)Resource("FrameMenu-Card") };
            var contextMenuItems = new StackLayout
            {
                AutomationId = "ContextMenuItems",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0d
            };
            contextMenuFrame.Content = contextMenuItems;
            contextMenuContainer.Children.Add(contextMenuFrame);
            cardGrid.Children.Add(contextMenuContainer);

            cardFrame.Content = cardGrid;
            cardContainer.Children.Add(cardFrame);

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            void Register(string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                    element.StyleId = name;
            }

            Register("StackLayoutContainer", stackLayoutContainer);
            Register("ListItemIconFrameContainer", listItemIconFrameContainer);
            Register("ListItemIconFrame", listItemIconFrame);
            Register("ListItemIconFrameTintedImage", listItemIconFrameTintedImage);
            Register("Title", title);
            Register("Subtitle", subtitle);
            Register("ContextMenuButtonIconFrame", contextMenuButtonIconFrame);
            Register("ContextMenuImage", contextMenuImage);
            Register("DescriptionContainer", descriptionContainer);
            Register("Description", description);
            Register("Description2ndLine", description2ndLine);
            Register("MainActionButtonContainer", mainActionButtonContainer);
            Register("MainActionButton", mainActionButton);
            Register("WarningContainer", warningContainer);
            Register("WarningLabel", warningLabel);
            Register("ExpandableButtonContainer", expandableButtonContainer);
            Register("ListItemExpandIcon", listItemExpandIcon);
            Register("ExpandableAreaContainer", expandableAreaContainer);
            Register("ExpandableAreaName", expandableAreaName);
            Register("ExpandableAreaItems", expandableAreaItems);
            Register("ContextMenuContainer", contextMenuContainer);
            Register("ContextMenuItems", contextMenuItems);

            StackLayoutContainer = stackLayoutContainer;
            ListItemIconFrameContainer = listItemIconFrameContainer;
            ListItemIconFrame = listItemIconFrame;
            ListItemIconFrameTintedImage = listItemIconFrameTintedImage;
            Title = title;
            Subtitle = subtitle;
            ContextMenuButtonIconFrame = contextMenuButtonIconFrame;
            ContextMenuImage = contextMenuImage;
            DescriptionContainer = descriptionContainer;
            Description = description;
            Description2ndLine = description2ndLine;
            MainActionButtonContainer = mainActionButtonContainer;
            MainActionButton = mainActionButton;
            WarningContainer = warningContainer;
            WarningLabel = warningLabel;
            ExpandableButtonContainer = expandableButtonContainer;
            ListItemExpandIcon = listItemExpandIcon;
            ExpandableAreaContainer = expandableAreaContainer;
            ExpandableAreaName = expandableAreaName;
            ExpandableAreaItems = expandableAreaItems;
            ContextMenuContainer = contextMenuContainer;
            ContextMenuItems = contextMenuItems;

            View = cardContainer;
        }
    }
}
