/*
 * Builds the create-appointment screen in code: a scrolling card shows the selected date, then a
 * calendar area and a start/finish time area that share one grid cell. Below them sit a
 * confirm/back button, a day-info row with an expand icon, an expandable area and a save button
 * floating over the scroll view. Nearly all changing state comes from bindings and data triggers
 * against the page's BindingContext, with HasDateSelected swapping the calendar for the time
 * fields, changing the main button's text and switching the save styles. Styles, colours and sizes
 * come from FindStaticResource, which needs Resources set first and the application dictionary to
 * hold every other key.
 */
using Nfield.Capi.Client.Forms.Converters;
using Nfield.Capi.Client.Forms.Resources;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Views.Appointments
{
    public partial class CreateAppointmentPage : ContentPage
    {
        /// <summary>
        /// Builds the whole visual tree in one pass, inner controls before their parents, then
        /// attaches it to Content and copies selected controls into members. Every Binding here
        /// names only a path, so nothing shows data until a BindingContext is supplied.
        /// </summary>
        void InitializeComponent ()
        {
            // One converter instance is shared: it is registered under "isNotNull" and also passed
            // straight to the bindings for DayInfoText and ExpandableAreaItems.
            var isNotNull = new IsNotNull ();
            // Replacing Resources drops anything already in the page dictionary. This must run
            // before the first FindStaticResource call so that page-level keys such as "isNotNull"
            // are found before the application dictionary is searched.
            Resources = new ResourceDictionary ();
            Resources.Add ("isNotNull", isNotNull);
            Title = StringResources.title_create_appointment;
            NavigationPage.SetHasNavigationBar (this, false);

            // A single star row fills the page height. Both pageStack and saveButtonContainer go
            // into row 0, so they overlap, and the later child, the save container, draws on top.
            var mainContent = new Grid {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mainContent.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });

            var pageStack = new StackLayout {
                Style = (Style) FindStaticResource ("StackContainer"),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start
            };

            // The 100-unit bottom padding lets the card scroll up clear of the strip where the
            // floating save button sits over the scroll view.
            var scrollView = new ScrollView {
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = (Color) FindStaticResource ("Primary"),
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = new Thickness (0.0, 0.0, 0.0, 100.0)
            };

            var cardFrame = new Frame {
                Style = (Style) FindStaticResource ("FrameCard-CreateAppointment")
            };

            var cardStack = new StackLayout ();

            var selectedDateStack = new StackLayout {
                BackgroundColor = (Color) FindStaticResource ("AccentDark"),
                Margin = new Thickness (0.0),
                Padding = new Thickness (15.0, 30.0, 15.0, 15.0)
            };
            var selectedDateLabel = new Label {
                Text = StringResources.create_appointment_selected_date,
                TextColor = (Color) FindStaticResource ("PrimaryLight"),
                FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label))
            };
            selectedDateStack.Children.Add (selectedDateLabel);
            var labelCurrentDate = new Label {
                AutomationId = "LabelCurrentDate",
                TextColor = (Color) FindStaticResource ("PrimaryLight"),
                FontSize = Device.GetNamedSize (NamedSize.Title, typeof (Label))
            };
            // The format joins an abbreviated day name and a literal ", " with the culture's
            // month/day pattern. In en-US a Saturday, 15 June gives "Sat, June 15".
            labelCurrentDate.SetBinding (Label.TextProperty, new Binding ("SelectedDate", stringFormat: "{0:ddd, }{0:M}"));
            selectedDateStack.Children.Add (labelCurrentDate);
            cardStack.Children.Add (selectedDateStack);

            var detailsStack = new StackLayout {
                Padding = (Thickness) FindStaticResource ("FrameListItemPadding")
            };

            // calendarContainer and timeContainer are both placed in this grid's only row, so they
            // occupy the same cell and are told apart only by opacity and visibility.
            var calendarGrid = new Grid {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            calendarGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });

            var calendarContainer = new StackLayout {
                AutomationId = "CalendarContainer",
                Opacity = 1.0
            };
            Grid.SetRow (calendarContainer, 0);
            // When HasDateSelected matches "True", the calendar fades to opacity 0 but keeps its
            // place in layout. Once the trigger stops matching, the opacity goes back to the 1.0
            // set above.
            var calendarTrigger = new DataTrigger (typeof (StackLayout)) {
                Binding = new Binding ("HasDateSelected"),
                Value = "True"
            };
            calendarTrigger.Setters.Add (new Setter { Property = VisualElement.OpacityProperty, Value = 0.0 });
            calendarContainer.Triggers.Add (calendarTrigger);
            calendarGrid.Children.Add (calendarContainer);

            var timeContainer = new StackLayout {
                AutomationId = "TimeContainer",
                Orientation = StackOrientation.Vertical,
                Padding = (Thickness) FindStaticResource ("FrameListItemPadding")
            };
            // The time fields are visible only while HasDateSelected is true. The container is
            // added to the grid after the calendar container, so it is drawn above it.
            timeContainer.SetBinding (VisualElement.IsVisibleProperty, new Binding ("HasDateSelected"));

            var startTimeStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center
            };
            var startTimeLabel = new Label {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness (0.0, 15.0, 0.0, 10.0),
                Text = StringResources.create_appointment_start_time
            };
            startTimeStack.Children.Add (startTimeLabel);

            var startTimeFields = new StackLayout {
                Orientation = StackOrientation.Horizontal
            };

            var startHourStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End
            };
            var startTimeHour = new Entry {
                AutomationId = "StartTimeHour",
                ReturnType = ReturnType.Next,
                Style = (Style) FindStaticResource ("Entry-Appointment")
            };
            // The hour and minute entries both read InitialSelectedTime and differ only in format.
            // A time of 14:07 shows "14" here and "07" in the minute entry.
            startTimeHour.SetBinding (Entry.TextProperty, new Binding ("InitialSelectedTime", stringFormat: "{0:HH}"));
            startHourStack.Children.Add (startTimeHour);
            startHourStack.Children.Add (new Label { Text = StringResources.create_appointment_hour });
            startTimeFields.Children.Add (startHourStack);

            var startSeparator = new Label {
                Margin = new Thickness (10.0, 0.0, 10.0, 20.0),
                Text = ":",
                FontSize = 60.0,
                TextColor = (Color) FindStaticResource ("PrimaryDarkText")
            };
            startTimeFields.Children.Add (startSeparator);

            var startMinuteStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start
            };
            var startTimeMinute = new Entry {
                AutomationId = "StartTimeMinute",
                ReturnType = ReturnType.Next,
                Style = (Style) FindStaticResource ("Entry-Appointment")
            };
            startTimeMinute.SetBinding (Entry.TextProperty, new Binding ("InitialSelectedTime", stringFormat: "{0:mm}"));
            startMinuteStack.Children.Add (startTimeMinute);
            startMinuteStack.Children.Add (new Label { Text = StringResources.create_appointment_minute });
            startTimeFields.Children.Add (startMinuteStack);

            startTimeStack.Children.Add (startTimeFields);
            timeContainer.Children.Add (startTimeStack);

            var finishTimeStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center
            };
            var finishTimeLabel = new Label {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness (0.0, 15.0, 0.0, 10.0),
                Text = StringResources.create_appointment_finish_time
            };
            finishTimeStack.Children.Add (finishTimeLabel);

            var finishTimeFields = new StackLayout {
                Orientation = StackOrientation.Horizontal
            };

            var finishHourStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End
            };
            var finishTimeHour = new Entry {
                AutomationId = "FinishTimeHour",
                ReturnType = ReturnType.Next,
                Style = (Style) FindStaticResource ("Entry-Appointment")
            };
            // The finish entries bind to the same InitialSelectedTime as the start entries, so
            // both pairs begin with the same hour and minute.
            finishTimeHour.SetBinding (Entry.TextProperty, new Binding ("InitialSelectedTime", stringFormat: "{0:HH}"));
            finishHourStack.Children.Add (finishTimeHour);
            finishHourStack.Children.Add (new Label { Text = StringResources.create_appointment_hour });
            finishTimeFields.Children.Add (finishHourStack);

            var finishSeparator = new Label {
                Margin = new Thickness (10.0, 0.0, 10.0, 30.0),
                Text = ":",
                FontSize = 50.0,
                TextColor = (Color) FindStaticResource ("PrimaryDarkText")
            };
            finishTimeFields.Children.Add (finishSeparator);

            var finishMinuteStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start
            };
            var finishTimeMinute = new Entry {
                AutomationId = "FinishTimeMinute",
                ReturnType = ReturnType.Next,
                Style = (Style) FindStaticResource ("Entry-Appointment")
            };
            finishTimeMinute.SetBinding (Entry.TextProperty, new Binding ("InitialSelectedTime", stringFormat: "{0:mm}"));
            finishMinuteStack.Children.Add (finishTimeMinute);
            finishMinuteStack.Children.Add (new Label { Text = StringResources.create_appointment_minute });
            finishTimeFields.Children.Add (finishMinuteStack);

            finishTimeStack.Children.Add (finishTimeFields);
            timeContainer.Children.Add (finishTimeStack);

            calendarGrid.Children.Add (timeContainer);
            detailsStack.Children.Add (calendarGrid);

            var mainActionButton = new Button {
                AutomationId = "MainActionButton",
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                TextColor = (Color) FindStaticResource ("AccentDarkText"),
                BorderWidth = 0.0,
                FontAttributes = FontAttributes.Bold,
                Text = StringResources.create_appointment_confirm_date
            };
            // The button's clicks go to OnButtonClicked whatever its current text. The trigger
            // below swaps the text from confirm to back while HasDateSelected is true, and it
            // reverts when the trigger stops matching.
            mainActionButton.Clicked += OnButtonClicked;
            var mainActionTrigger = new DataTrigger (typeof (Button)) {
                Binding = new Binding ("HasDateSelected"),
                Value = "True"
            };
            mainActionTrigger.Setters.Add (new Setter { Property = Button.TextProperty, Value = StringResources.create_appointment_back });
            mainActionButton.Triggers.Add (mainActionTrigger);
            detailsStack.Children.Add (mainActionButton);

            var separator = new BoxView {
                HeightRequest = 0.5,
                BackgroundColor = (Color) FindStaticResource ("Separator"),
                Margin = new Thickness (0.0, 15.0, 0.0, 15.0)
            };
            detailsStack.Children.Add (separator);

            var dayInfoRow = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };

            var warningContainer = new StackLayout {
                AutomationId = "WarningContainer",
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // The warning row's visibility follows the isNotNull converter's result for
            // DayInfoText. The label inside takes its text from the same path and its colour from
            // SelectedDateColor.
            warningContainer.SetBinding (VisualElement.IsVisibleProperty, new Binding ("CalendarItemData.DayInfoText", converter: isNotNull));
            var labelDayInfo = new Label {
                AutomationId = "LabelDayInfo",
                VerticalTextAlignment = TextAlignment.Center
            };
            labelDayInfo.SetBinding (Label.TextColorProperty, new Binding ("SelectedDateColor"));
            labelDayInfo.SetBinding (Label.TextProperty, new Binding ("CalendarItemData.DayInfoText"));
            warningContainer.Children.Add (labelDayInfo);
            dayInfoRow.Children.Add (warningContainer);

            var expandButtonStack = new StackLayout {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The recognizer is attached to the whole right-aligned stack, so a tap anywhere on
            // it, the icon frame included, raises OnExpandButtonClicked.
            var tapGestureRecognizer = new TapGestureRecognizer ();
            tapGestureRecognizer.Tapped += OnExpandButtonClicked;
            expandButtonStack.GestureRecognizers.Add (tapGestureRecognizer);

            var expandIconFrame = new Frame {
                Style = (Style) FindStaticResource ("FrameIcon-Card")
            };
            var listItemExpandIcon = new Image {
                AutomationId = "ListItemExpandIcon",
                Opacity = 1.0
            };
            listItemExpandIcon.SetBinding (Image.SourceProperty, new Binding ("CalendarItemData.ExpandableButtonImage"));
            // When the converter's result for ExpandableAreaItems matches "False", the icon dims
            // to 0.5. Only its opacity changes, so the enclosing stack still receives taps.
            var expandIconTrigger = new DataTrigger (typeof (Image)) {
                Binding = new Binding ("CalendarItemData.ExpandableAreaItems", converter: isNotNull),
                Value = "False"
            };
            expandIconTrigger.Setters.Add (new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });
            listItemExpandIcon.Triggers.Add (expandIconTrigger);
            expandIconFrame.Content = listItemExpandIcon;
            expandButtonStack.Children.Add (expandIconFrame);
            dayInfoRow.Children.Add (expandButtonStack);
            detailsStack.Children.Add (dayInfoRow);

            // The (Style), (Color), (Thickness) and (double) casts used throughout need the stored
            // resource to be exactly that type; a resource of another type throws
            // InvalidCastException while the page is being built.
            var expandableAreaContainer = new StackLayout {
                AutomationId = "ExpandableAreaContainer",
                Style = (Style) FindStaticResource ("StackExpandableContainer-Card")
            };
            // The expanded flag is bound to IsVisible, so this area shows only while it is
            // expanded.
            expandableAreaContainer.SetBinding (VisualElement.IsVisibleProperty, new Binding ("CalendarItemData.ExpandableAreaExpanded"));

            var expandableAreaStack = new StackLayout ();

            var expandableAreaTitle = new StackLayout {
                Spacing = 0.0,
                Orientation = StackOrientation.Vertical,
                HeightRequest = (double) FindStaticResource ("ExpandableTitleHeight")
            };
            expandableAreaTitle.Children.Add (new BoxView {
                Style = (Style) FindStaticResource ("BoxVerticalSeparator")
            });
            var expandableTitleContainer = new StackLayout {
                Style = (Style) FindStaticResource ("StackExpandableSubcontainer-Card")
            };
            var expandableTitleText = new Label {
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Start
            };
            expandableTitleText.SetBinding (Label.TextProperty, new Binding ("CalendarItemData.ExpandableAreaTitle"));
            expandableTitleContainer.Children.Add (expandableTitleText);
            expandableAreaTitle.Children.Add (expandableTitleContainer);
            expandableAreaStack.Children.Add (expandableAreaTitle);

            var expandableItemsContainer = new StackLayout {
                Style = (Style) FindStaticResource ("StackExpandableSubcontainer-Card")
            };
            // This grid is left empty here. It is kept in the ExpandableAreaItems member at the
            // end of the method, which is the only reference to it outside this method.
            var expandableAreaItems = new Grid {
                AutomationId = "ExpandableAreaItems"
            };
            expandableItemsContainer.Children.Add (expandableAreaItems);
            expandableAreaStack.Children.Add (expandableItemsContainer);

            expandableAreaContainer.Children.Add (expandableAreaStack);
            detailsStack.Children.Add (expandableAreaContainer);

            cardStack.Children.Add (detailsStack);
            cardFrame.Content = cardStack;
            scrollView.Content = cardFrame;
            pageStack.Children.Add (scrollView);
            mainContent.Children.Add (pageStack);

            // End on both axes puts the save container in the bottom-right corner of the shared
            // row. It sits above the scroll view because it is added to mainContent second.
            var saveButtonContainer = new StackLayout {
                AutomationId = "SaveButtonContainer",
                Style = (Style) FindStaticResource ("StackContainer"),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow (saveButtonContainer, 0);
            // The container tap and the button's Clicked event (wired at 359) both route to
            // TapSaveCommand, so the frame around the button also reacts to taps.
            var saveGestureRecognizer = new TapGestureRecognizer ();
            saveGestureRecognizer.Tapped += TapSaveCommand;
            saveButtonContainer.GestureRecognizers.Add (saveGestureRecognizer);

            var saveButtonFrame = new Frame {
                AutomationId = "SaveButtonFrame",
                Style = (Style) FindStaticResource ("FrameFloatingButton")
            };
            // While HasDateSelected matches "False", the frame switches to the disabled style, and
            // it goes back to its original style when the trigger stops matching. The disabled
            // Style object is looked up once here, so later replacement of that resource is not
            // picked up.
            var saveFrameTrigger = new DataTrigger (typeof (Frame)) {
                Binding = new Binding ("HasDateSelected"),
                Value = "False"
            };
            saveFrameTrigger.Setters.Add (new Setter {
                Property = VisualElement.StyleProperty,
                Value = FindStaticResource ("FrameFloatingButtonDisabled")
            });
            saveButtonFrame.Triggers.Add (saveFrameTrigger);

            var saveButton = new Button {
                AutomationId = "SaveButton",
                Style = (Style) FindStaticResource ("ButtonFloatingSave")
            };
            saveButton.Clicked += TapSaveCommand;
            // This mirrors the frame trigger for the button, so the frame and the button switch to
            // their disabled styles together.
            var saveButtonTrigger = new DataTrigger (typeof (Button)) {
                Binding = new Binding ("HasDateSelected"),
                Value = "False"
            };
            saveButtonTrigger.Setters.Add (new Setter {
                Property = VisualElement.StyleProperty,
                Value = FindStaticResource ("ButtonFloatingSaveDisabled")
            });
            saveButton.Triggers.Add (saveButtonTrigger);

            saveButtonFrame.Content = saveButton;
            saveButtonContainer.Children.Add (saveButtonFrame);
            mainContent.Children.Add (saveButtonContainer);

            // The grid becomes the MainContent of a BaseContentView, and that view, not the grid,
            // is the page's Content.
            var baseContent = new BaseContentView ();
            baseContent.MainContent = mainContent;
            Content = baseContent;

            // These assignments run only after the full tree is attached, so every member refers
            // to a control that is already part of the page's Content.
            BaseContent = baseContent;
            LabelCurrentDate = labelCurrentDate;
            CalendarContainer = calendarContainer;
            TimeContainer = timeContainer;
            StartTimeHour = startTimeHour;
            StartTimeMinute = startTimeMinute;
            FinishTimeHour = finishTimeHour;
            FinishTimeMinute = finishTimeMinute;
            MainActionButton = mainActionButton;
            WarningContainer = warningContainer;
            LabelDayInfo = labelDayInfo;
            ListItemExpandIcon = listItemExpandIcon;
            ExpandableAreaContainer = expandableAreaContainer;
            ExpandableAreaItems = expandableAreaItems;
            SaveButtonContainer = saveButtonContainer;
            SaveButtonFrame = saveButtonFrame;
            SaveButton = saveButton;
        }

        /// <summary>
        /// Returns the value from the page's own Resources when the key is there, and otherwise
        /// from the application-wide dictionary. During InitializeComponent the page dictionary
        /// holds only "isNotNull", so every style, colour and size key is resolved from the
        /// application. Because the value is read once, later changes to a resource do not reach
        /// controls already built.
        /// </summary>
        private object FindStaticResource (string key)
        {
            if (Resources != null && Resources.TryGetValue (key, out var value))
                return value;
            // The indexer is used rather than TryGetValue, so a key missing from the application
            // dictionary throws KeyNotFoundException and aborts page construction.
            // Application.Current must also already be set.
            return Application.Current.Resources [key];
        }
    }
}
