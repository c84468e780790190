/*
 * Builds the create-appointment screen in code: a date header, then a calendar area and a time
 * area that share one grid cell, a toggle button, day info, an events list and a floating save
 * button. Data triggers and bindings on the view model's HasDateSelected switch between the
 * calendar and the time entries, relabel the toggle button and give the save button and its frame
 * their disabled styles while it is false. Saving reads the four time entries into an
 * AppointmentDraftModel and, depending on CheckFirstRecord, either stores calendar events and
 * opens the appointment list or reloads first-event data and steps back.
 */
using Microsoft.Maui.Controls.Xaml;
using Nfield.Capi.Client.Maui.App.Logic.Events;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.Base.Models.Common;
using Nfield.Capi.Client.Maui.Converters;
using Nfield.Capi.Client.Maui.Core;
using Nfield.Capi.Client.Maui.Core.Interfaces.Services;
using Nfield.Capi.Client.Maui.Core.Model.Shared;
using Nfield.Capi.Client.Maui.Core.ViewModel.Appointments;
using Plugin.Maui.Calendar.Helpers;
using INavigationManager = Nfield.Capi.Client.Maui.Core.Interfaces.Services.INavigationManager;

namespace Nfield.Capi.Client.Maui.Views.Appointments;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CreateAppointmentPage : ContentPage
{
    CreateAppointmentViewModel _viewModel;
    readonly INavigationManager _navigationManager;

    BaseContentView BaseContent;
    Label LabelCurrentDate;
    StackLayout CalendarContainer;
    StackLayout TimeContainer;
    Entry StartTimeHour;
    Entry StartTimeMinute;
    Entry FinishTimeHour;
    Entry FinishTimeMinute;
    Button MainActionButton;
    StackLayout WarningContainer;
    Label LabelDayInfo;
    StackLayout ExpandableAreaContainer;
    ListView eventsListView;
    StackLayout SaveButtonContainer;
    Frame SaveButtonFrame;
    Button SaveButton;

    public CreateAppointmentPage(
        CreateAppointmentViewModel viewModel,
        INavigationManager navigationManager,
        ILoadingService loadingService,
        IPreviousNavigationService previousNavigationService
    )
    {
        _viewModel = viewModel;
        _navigationManager = navigationManager;
        // The local InitializeComponent reads styles and colours from
        // Application.Current.Resources, so the app's resources must be loaded before this page is
        // constructed.
        InitializeComponent();
    }

    void InitializeComponent()
    {
        Resources = new ResourceDictionary { { "isNotNull", new IsNotNull() } };
        Title = StringResources.title_create_appointment;
        NavigationPage.SetHasNavigationBar(this, true);

        LabelCurrentDate = new Label
        {
            AutomationId = "LabelCurrentDate",
            TextColor = FindResource<Color>("PrimaryLight"),
            FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
        };
        LabelCurrentDate.SetBinding(Label.TextProperty, new Binding("SelectedDate", stringFormat: "{0:ddd, }{0:M}"));

        var header = new StackLayout
        {
            BackgroundColor = FindResource<Color>("AccentDark"),
            Margin = new Thickness(0),
            Padding = new Thickness(15, 30, 15, 15),
            Children =
            {
                new Label
                {
                    Text = StringResources.create_appointment_selected_date,
                    TextColor = FindResource<Color>("PrimaryLight"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                },
                LabelCurrentDate
            }
        };

        CalendarContainer = new StackLayout
        {
            AutomationId = "CalendarContainer",
            Opacity = 1
        };
        Grid.SetRow(CalendarContainer, 0);
        CalendarContainer.Triggers.Add(new DataTrigger(typeof(StackLayout))
        {
            Binding = new Binding("HasDateSelected"),
            Value = "True",
            Setters = { new Setter { Property = VisualElement.OpacityProperty, Value = 0d } }
        });

        StartTimeHour = CreateTimeEntry("StartTimeHour", "{0:HH}");
        StartTimeMinute = CreateTimeEntry("StartTimeMinute", "{0:mm}");
        FinishTimeHour = CreateTimeEntry("FinishTimeHour", "{0:HH}");
        FinishTimeMinute = CreateTimeEntry("FinishTimeMinute", "{0:mm}");

        TimeContainer = new StackLayout
        {
            AutomationId = "TimeContainer",
            Orientation = StackOrientation.Vertical,
            Padding = FindResource<Thickness>("FrameListItemPadding"),
            Children =
            {
                new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Center,
                    Children =
                    {
                        CreateTimeTitle(StringResources.create_appointment_start_time),
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    HorizontalOptions = LayoutOptions.End,
                                    Children =
                                    {
                                        StartTimeHour,
                                        new Label { Text = StringResources.create_appointment_hour }
                                    }
                                },
                                new Label
                                {
                                    Margin = new Thickness(10, 0, 10, 20),
                                    Text = ":",
                                    FontSize = 60,
                                    TextColor = FindResource<Color>("PrimaryDarkText")
                                },
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    HorizontalOptions = LayoutOptions.Start,
                                    Children =
                                    {
                                        StartTimeMinute,
                                        new Label { Text = StringResources.create_appointment_minute }
                                    }
                                }
                            }
                        }
                    }
                },
                new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Center,
                    Children =
                    {
                        CreateTimeTitle(StringResources.create_appointment_finish_time),
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    HorizontalOptions = LayoutOptions.End,
                                    Children =
                                    {
                                        FinishTimeHour,
                                        new Label { Text = StringResources.create_appointment_hour }
                                    }
                                },
                                new Label
                                {
                                    Margin = new Thickness(10, 0, 10, 30),
                                    Text = ":",
                                    FontSize = 50,
                                    TextColor = FindResource<Color>("PrimaryDarkText")
                                },
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    HorizontalOptions = LayoutOptions.Start,
                                    Children =
                                    {
                                        FinishTimeMinute,
                                        new Label { Text = StringResources.create_appointment_minute }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        };
        TimeContainer.SetBinding(VisualElement.IsVisibleProperty, "HasDateSelected");

        MainActionButton = new Button
        {
            AutomationId = "MainActionButton",
            HorizontalOptions = LayoutOptions.End,
            BackgroundColor = Colors.Transparent,
            TextColor = FindResource<Color>("AccentDarkText"),
            BorderWidth = 0,
            FontAttributes = FontAttributes.Bold,
            Text = StringResources.create_appointment_confirm_date
        };
        MainActionButton.Clicked += OnButtonClicked;
        MainActionButton.Triggers.Add(new DataTrigger(typeof(Button))
        {
            Binding = new Binding("HasDateSelected"),
            Value = "True",
            Setters = { new Setter { Property = Button.TextProperty, Value = StringResources.create_appointment_back } }
        });

        LabelDayInfo = new Label
        {
            AutomationId = "LabelDayInfo",
            VerticalTextAlignment = TextAlignment.Center
        };
        LabelDayInfo.SetBinding(Label.TextColorProperty, "SelectedDateColor");
        LabelDayInfo.SetBinding(Label.TextProperty, "CalendarData.DayInfoText");

        WarningContainer = new StackLayout
        {
            AutomationId = "WarningContainer",
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            IsVisible = true,
            Children = { LabelDayInfo }
        };

        var scheduleTitle = new Label
        {
            Text = StringResources.create_appointment_schedule_area_title,
            LineBreakMode = LineBreakMode.TailTruncation,
            VerticalOptions = LayoutOptions.Start
        };
        scheduleTitle.SetBinding(VisualElement.IsVisibleProperty, "CalendarData.HasEvents");

        eventsListView = new ListView
        {
            BackgroundColor = Colors.Transparent,
            ItemTemplate = new DataTemplate(LoadDataTemplate)
        };
        eventsListView.SetBinding(ListView.ItemsSourceProperty, "CalendarData.CalendarEventItems");

        ExpandableAreaContainer = new StackLayout
        {
            AutomationId = "ExpandableAreaContainer",
            IsEnabled = true,
            Style = FindResource<Style>("StackCalendarEventsContainer"),
            Opacity = 1,
            IsVisible = true,
            Children =
            {
                new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            Spacing = 0,
                            Orientation = StackOrientation.Vertical,
                            HeightRequest = FindResource<double>("ExpandableTitleHeight"),
                            Children =
                            {
                                new BoxView { Style = FindResource<Style>("BoxVerticalSeparator") },
                                new StackLayout
                                {
                                    Style = FindResource<Style>("StackCalendarEventsSubcontainer"),
                                    Children = { scheduleTitle }
                                }
                            }
                        },
                        new StackLayout
                        {
                            Style = FindResource<Style>("StackCalendarEventsSubcontainer"),
                            BackgroundColor = Colors.Transparent,
                            Children = { eventsListView }
                        }
                    }
                }
            }
        };

        var body = new StackLayout
        {
            Padding = FindResource<Thickness>("FrameListItemPadding"),
            Children =
            {
                new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = { new RowDefinition(GridLength.Star) },
                    Children = { CalendarContainer, TimeContainer }
                },
                MainActionButton,
                new BoxView
                {
                    HeightRequest = 0.5,
                    BackgroundColor = FindResource<Color>("Separator"),
                    Margin = new Thickness(0, 15, 0, 15)
                },
                new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { WarningContainer }
                },
                ExpandableAreaContainer
            }
        };

        SaveButton = new Button
        {
            AutomationId = "SaveButton",
            Style = FindResource<Style>("ButtonFloatingSave")
        };
        SaveButton.Clicked += TapSaveCommand;
        SaveButton.Triggers.Add(new DataTrigger(typeof(Button))
        {
            Binding = new Binding("HasDateSelected"),
            Value = "False",
            Setters = { new Setter { Property = VisualElement.StyleProperty, Value = FindResource<Style>("ButtonFloatingSaveDisabled") } }
        });

        SaveButtonFrame = new Frame
        {
            AutomationId = "SaveButtonFrame",
            Style = FindResource<Style>("FrameFloatingButton"),
            Content = SaveButton
        };
        SaveButtonFrame.Triggers.Add(new DataTrigger(typeof(Frame))
        {
            Binding = new Binding("HasDateSelected"),
            Value = "False",
            Setters = { new Setter { Property = VisualElement.StyleProperty, Value = FindResource<Style>("FrameFloatingButtonDisabled") } }
        });

        var saveTap = new TapGestureRecognizer();
        saveTap.Tapped += TapSaveCommand;

        SaveButtonContainer = new StackLayout
        {
            AutomationId = "SaveButtonContainer",
            Style = FindResource<Style>("StackContainer"),
            Orientation = StackOrientation.Vertical,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.End,
            Children = { SaveButtonFrame }
        };
        Grid.SetRow(SaveButtonContainer, 0);
        SaveButtonContainer.GestureRecognizers.Add(saveTap);

        BaseContent = new BaseContentView
        {
            MainContent = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { new RowDefinition(GridLength.Star) },
                Children =
                {
                    new StackLayout
                    {
                        Style = FindResource<Style>("StackContainer"),
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.Start,
                        Children =
                        {
                            new ScrollView
                            {
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                BackgroundColor = FindResource<Color>("Primary"),
                                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                                Padding = new Thickness(0, 0, 0, 100),
                                Content = new Frame
                                {
                                    Style = FindResource<Style>("FrameCard-CreateAppointment"),
                                    Content = new StackLayout { Children = { header, body } }
                                }
                            }
                        }
                    },
                    SaveButtonContainer
                }
            }
        };

        Content = BaseContent;
    }

    /// <summary>
    /// A key whose value is of another type than T fails the cast with InvalidCastException.
    /// </summary>
    static T FindResource<T>(string key) => (T)Application.Current.Resources[key];

    static Entry CreateTimeEntry(string automationId, string stringFormat)
    {
        var entry = new Entry
        {
            AutomationId = automationId,
            ReturnType = ReturnType.Next,
            Style = FindResource<Style>("Entry-Appointment")
        };
        // The hour and minute entries bind to the same InitialSelectedTime and differ only in
        // format, so 14:05 shows "14" with {0:HH} and "05" with {0:mm}.
        entry.SetBinding(Entry.TextProperty, new Binding("InitialSelectedTime", stringFormat: stringFormat));
        return entry;
    }

    static Label CreateTimeTitle(string text) => new Label
    {
        FontAttributes = FontAttributes.Bold,
        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Center,
        Margin = new Thickness(0, 15, 0, 10),
        Text = text
    };

    void OnButtonClicked(object sender, EventArgs e)
    {
        // Flipping the flag drives every HasDateSelected trigger at once, e.g. going to true fades
        // the calendar to opacity 0, shows the time area and relabels this button to back.
        _viewModel.HasDateSelected = !_viewModel.HasDateSelected;
    }

    /// <summary>
    /// Both the save button's Clicked event and the tap recognizer on its container route here.
    /// </summary>
    async void TapSaveCommand(object sender, EventArgs e)
    {
        await SaveSurveyUnitAppointment();
    }

    private async Task SaveSurveyUnitAppointment()
    {
        // Without a chosen date nothing is saved and the page stays where it is.
        if (SelectedDate is null)
            return;

        // The times are copied as raw entry text, not parsed, so the receiver gets whatever the
        // user typed.
        AppointmentDraftModel appointmentDraftModel = new AppointmentDraftModel
        {
            AppointmentDate = (DateTime)SelectedDate,
            StartTimeHour = StartTimeHour.Text,
            StartTimeMinute = StartTimeMinute.Text,
            FinishTimeHour = FinishTimeHour.Text,
            FinishTimeMinute = FinishTimeMinute.Text
        };

        bool checkFirstRecord = await _viewModel.CheckFirstRecord();

        if (checkFirstRecord)
        {
            // Calendar events are stored before navigating away, and the draft event is raised
            // only after the navigation call completes.
            await _viewModel.SaveToCalendarEvents();

            await _navigationManager.GoToAppointmentList(appointmentDraftModel);

            EventsStorage.SaveCalendarEventsRequested?.Invoke(this, (appointmentDraftModel));
        }
        else
        {
            await _viewModel.GetInterviewerFirstEventData();

            await _navigationManager.StepBack();
        }
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // The calendar's bindings now resolve against CalendarData instead of the page's view
        // model.
        CalendarContainer.BindingContext = _viewModel.CalendarData;

        ExpandableAreaContainer.Opacity = 0;

        // Each subscription here is paired with the removal in OnNavigatedFrom, so repeated visits
        // add no duplicate handlers.
        _viewModel.SelectedDateEventsChanged += viewModel_SelectedDateEventsChanged;
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        _viewModel.SelectedDateEventsChanged -= viewModel_SelectedDateEventsChanged;

        base.OnNavigatedFrom(args);
    }
}
