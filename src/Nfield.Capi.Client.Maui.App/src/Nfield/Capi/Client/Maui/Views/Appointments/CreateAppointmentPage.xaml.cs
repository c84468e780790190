/*
 * Lets the user pick a date and start and finish times, then creates an appointment for the
 * current user's survey, sampling point and address. When the page appears, AppearingCommand loads
 * the existing appointments into the view model and builds a calendar, and OnCalendarBuilt puts
 * that calendar into CalendarContainer. Tapping save turns the selected date and the four time
 * entries into an AppointmentItem and runs SaveCommand. OnSave then converts the boolean result
 * into a ViewResult and pops the page. ValidateNumber keeps the hour and minute entries within
 * range as their text changes.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using TordeRia;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.ViewModels.Appointments;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.Views.CustomComponents;
using Serilog;
using StringResources = Nfield.Capi.Client.Maui.App.Resources.StringResources;

#pragma warning disable SA1001, SA1002, SA1008, SA1009, SA1010, SA1011, SA1013, SA1026

namespace Nfield.Capi.Client.Maui.Views.Appointments
{
    /// <summary>
    /// CreateAppointmentPage contains schedule functionality.
    /// The user can view a calendar and create an appointment.
    /// </summary>
    public partial class CreateAppointmentPage : ContentPage
    {
        /// <summary>
        /// Serves as the page's BindingContext and holds the selection state (HasDateSelected,
        /// SelectedDate) that the button handlers read and toggle.
        /// </summary>
        internal readonly CreateAppointmentViewModel _viewModel;
        private readonly ILogger _logger;
        private readonly ICommandFactory _commandFactory;
        private readonly IMainNavigationPage _mainNavigationPage;
        private readonly IGetAppointmentsFunction _getAppointmentsFunction;
        private readonly ICreateAppointmentFunction _createAppointmentFunction;
        private readonly ICurrentUser _currentUser;
        private readonly IAnimationHelper _animationHelper;
        private readonly ICalendarBuilder _calendarBuilder;
        private readonly IAppCenterEventTraker _appCenterEventTraker;
        /// <summary>
        /// Text written into an hour or minute entry when its new text is not a non-negative
        /// integer.
        /// </summary>
        internal const string MinValue = "0";

        /// <summary>
        /// Gets or sets the appearing command.
        /// </summary>
        /// <value>
        /// The appearing command.
        /// </value>
        public ICommand AppearingCommand { get; set; }

        /// <summary>
        /// Gets or sets the save command.
        /// </summary>
        /// <value>
        /// The save command.
        /// </value>
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Gets the static resource.
        /// </summary>
        /// <value>
        /// The static resource.
        /// </value>
        public Color StaticResource { get; private set; }

        public CreateAppointmentPage(
            ILogger logger,
            IMainNavigationPage mainNavigationPage,
            ICommandFactory commandFactory,
            IGetAppointmentsFunction getAppointmentsFunction,
            ICreateAppointmentFunction createAppointmentFunction,
            ICurrentUser currentUser,
            IAnimationHelper animationHelper,
            ICalendarBuilder calendarBuilder,
            IAppCenterEventTraker appCenterEventTraker)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(getAppointmentsFunction, nameof(getAppointmentsFunction));
            Ensure.ArgumentNotNull(createAppointmentFunction, nameof(createAppointmentFunction));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
            Ensure.ArgumentNotNull(animationHelper, nameof(animationHelper));
            Ensure.ArgumentNotNull(calendarBuilder, nameof(calendarBuilder));
            Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));

            InitializeComponent();

            // The logger is tagged with this page's type, and the same tagged logger is passed on
            // to the view model.
            _logger = logger.ForContext(GetType());
            _mainNavigationPage = mainNavigationPage;
            _commandFactory = commandFactory;
            _getAppointmentsFunction = getAppointmentsFunction;
            _createAppointmentFunction = createAppointmentFunction;
            _currentUser = currentUser;
            _animationHelper = animationHelper;
            _calendarBuilder = calendarBuilder;
            _appCenterEventTraker = appCenterEventTraker;

            // A single assignment sets both the binding source and the field, so the bindings and
            // the code-behind share one view model instance.
            BindingContext = _viewModel = new CreateAppointmentViewModel(_logger);
            eventsListView.ItemTemplate = LoadDataTemplate();

            // The appointments are read and the calendar built off the page's thread; the built
            // calendar is placed on the page by OnCalendarBuilt.
            AppearingCommand = commandFactory.Create<object, ICalendarWrapper>(_viewModel, nameof(AppearingCommand), _ =>
            {
                _viewModel.LoadCalendarEvents(_getAppointmentsFunction);
                return _calendarBuilder.Build(_viewModel);
            }, OnCalendarBuilt, true, Dispatcher);

            // Each AppointmentItem passed to Execute goes to the create-appointment function, and
            // its boolean result is handed to OnSave.
            SaveCommand = commandFactory.Create<AppointmentItem, bool>(_viewModel, nameof(SaveCommand), _createAppointmentFunction.Execute, OnSave, true, Dispatcher);
        }

        /// <summary>
        /// On appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            // The argument is ignored, because the appearing lambda discards its parameter. Each
            // appearance reloads the appointments and rebuilds the calendar.
            AppearingCommand.Execute(default);
            _appCenterEventTraker.TrackUIUsage(UiUsage.ShowAppointment);
        }

        internal void OnButtonClicked(object sender, EventArgs e)
        {
            if (_viewModel is not null)
            {
                // Flips the date-selected flag on each click. TapSaveCommand only saves while this
                // flag is true.
                _viewModel.HasDateSelected = !_viewModel.HasDateSelected;
            }
        }

        /// <summary>
        /// Called when [calendar built].
        /// </summary>
        /// <param name="calendarWrapper">The calendar wrapper.</param>
        /// <exception cref="System.ArgumentNullException">calendarWrapper.</exception>
        public void OnCalendarBuilt(ICalendarWrapper calendarWrapper)
        {
            // Every completed build is tracked as a calendar expansion, including each rebuild
            // when the page reappears.
            _appCenterEventTraker.TrackUIUsage(UiUsage.ExpandCalendar);
            _logger.Debug("Executing OnCalendarBuilt");

            Ensure.ArgumentNotNull(calendarWrapper, nameof(calendarWrapper));
            var mainThread = Dispatcher;
            // The callback may arrive off the UI thread. In that case the UI change is marshalled
            // through the dispatcher; otherwise it runs directly. Both branches do the same work.
            if (mainThread.IsDispatchRequired)
            {
                mainThread.Dispatch(() =>
                {
                    this.CalendarContainer.Opacity = 1;
                    // Clearing first means a calendar rebuilt on a later appearance replaces the
                    // old one rather than stacking a second one beneath it.
                    this.CalendarContainer.Children.Clear();
                    this.CalendarContainer.Children.Add((View)calendarWrapper.Calendar);
                });
            }
            else
            {
                this.CalendarContainer.Opacity = 1;
                this.CalendarContainer.Children.Clear();
                this.CalendarContainer.Children.Add((View)calendarWrapper.Calendar);
            }
        }

        /// <summary>
        /// Taps the save command.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        internal void TapSaveCommand(object sender, EventArgs e)
        {
            _appCenterEventTraker.TrackUIUsage(UiUsage.SaveAppointment);
            // With no date selected, the tap is still tracked, but nothing is saved and the user
            // gets no feedback.
            if (_viewModel.HasDateSelected)
            {
                _logger.Debug($"Executing TapSaveCommand");

                // Start and end share the same SelectedDate and differ only in their time entries.
                // For example, start "9"/"5" and finish "10"/"30" give 09:05 and 10:30 on the same
                // day.
                var resultItem = new AppointmentItem
                {
                    SurveyId = _currentUser.SurveyId,
                    SamplingPointId = _currentUser.SamplingPointId,
                    AddressId = _currentUser.AddressId,
                    AppointmentDate = CreateDateTime(_viewModel.SelectedDate, StartTimeHour.Text, StartTimeMinute.Text),
                    AppointmentEndDate = CreateDateTime(_viewModel.SelectedDate, FinishTimeHour.Text, FinishTimeMinute.Text),
                };
                this.SaveCommand.Execute(resultItem);
            }
        }

        internal static  DateTime CreateDateTime(DateTime selectedDay, string selectedHour, string selectedMinute)
        {
            // Keeps only the year, month and day of selectedDay, drops its time of day, and sets
            // seconds to zero. For example, "14" and "30" give 14:30:00 on that day. The texts are
            // parsed with the invariant culture, and text that is not an integer makes int.Parse
            // throw.
            return new DateTime(
                selectedDay.Year,
                selectedDay.Month,
                selectedDay.Day,
                int.Parse(selectedHour, CultureInfo.InvariantCulture),
                int.Parse(selectedMinute, CultureInfo.InvariantCulture),
                default);
        }

        /// <summary>
        /// Called when save completed.
        /// </summary>
        /// <param name="result">if set to <c>true</c> [result].</param>
        public void OnSave(bool result)
        {
            _logger.Debug("Executing OnSave");
            Ensure.ArgumentNotNull(result, nameof(result));
            // A true result becomes Success with the text "Success". A false result becomes Error
            // with the localized save-error message.
            var viewResult = new ViewResult(
                                result ? ViewResultType.Success : ViewResultType.Error,
                                result ? "Success" : StringResources.create_appointment_save_error);
            // The page is popped whatever the outcome, and the result is passed back through the
            // navigation page.
            _mainNavigationPage.PopAsync(viewResult, false).ConfigureAwait(false);
        }

        internal void OnMinuteTextChanged(object sender, TextChangedEventArgs e)
        {
            // Minutes are limited to 0–59.
            ValidateNumber(sender, e, 59);
        }

        internal void OnHourTextChanged(object sender, TextChangedEventArgs e)
        {
            // Hours are limited to 0–23.
            ValidateNumber(sender, e, 23);
        }

        /// <summary>
        /// Rewrites the entry's text after each change. With a maximum of 59: "7a" and "-3" become
        /// "0", "75" reverts to the previous text, and "07" is normalized to "7". Writing Text
        /// raises the change again, but the written value parses back to itself, so the text
        /// settles.
        /// </summary>
        internal static void ValidateNumber(object sender, TextChangedEventArgs e, int maxNumber)
        {
            var valid = int.TryParse(e.NewTextValue, out var number);
            // The sender is cast to Entry to reach its Text; the handler is wired to Entry
            // controls.
            var entry = sender as Entry;
            if (!valid || number < 0)
            {
                entry.Text = MinValue;
            }
            else if (number > maxNumber)
            {
                entry.Text = e.OldTextValue;
            }
            else
            {
                entry.Text = number.ToString(CultureInfo.InvariantCulture);
            }
        }

        internal void OnBackButtonClicked(object sender, EventArgs e)
        {
            // Going back reports a Success result with the text "back", so the receiving page gets
            // a success even though nothing was saved.
            var viewResult = new ViewResult(ViewResultType.Success, "back");
            _mainNavigationPage.PopAsync(viewResult, false);
        }
    }
}
