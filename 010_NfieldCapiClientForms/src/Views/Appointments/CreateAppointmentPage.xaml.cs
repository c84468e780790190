/*
 * Code-behind for a page that creates an appointment from a selected calendar day plus hour and
 * minute text entries. Tapping save builds an AppointmentItem from the current user's survey,
 * sampling point and address ids and the two times, then runs SaveCommand. OnCalendarBuilt and
 * OnSave are public callbacks: one places a built calendar view on the page, the other pops the
 * page with a success or error result. Hour and minute entries are normalized on every text
 * change. The expand button computes and stores the expandable area's height, which the later
 * animation reads.
 */
using TordeRia;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Forms.ViewModels.Appointments;
using Nfield.Capi.Client.Forms.Views.CustomComponents;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.Appointments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAppointmentPage : ContentPage
    {
        internal readonly CreateAppointmentViewModel _viewModel;
        private readonly Serilog.ILogger _logger;
        private readonly ICommandFactory _commandFactory;
        private readonly IMainNavigationPage _mainNavigationPage;
        private readonly IGetAppointmentsFunction _getAppointmentsFunction;
        private readonly ICreateAppointmentFunction _createAppointmentFunction;
        private readonly ICurrentUser _currentUser;
        private readonly IAnimationHelper _animationHelper;
        private readonly ICalendarBuilder _calendarBuilder;
        private readonly IAppCenterEventTraker _appCenterEventTraker;
        /// <summary>
        /// Set by OnExpandButtonClicked and read by OnExpandableAreaPropertieChanged, so it stays 0
        /// until the expand button has run once.
        /// </summary>
        internal double _expandableAreaHeight = 0;
        /// <summary>
        /// Text written into an hour or minute entry when its new text is empty, non-numeric or
        /// negative.
        /// </summary>
        internal const string MinValue = "0";

        public ICommand CreatingCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        public Color StaticResource { get; private set; }

        protected override void OnAppearing()
        {
            _appCenterEventTraker.TrackUIUsage(UiUsage.CreateAppointmentPageOpened);
            // Paired with SetPan on disappearing, so the resize setting applies only while this
            // page is shown.
            WindowSoftInputModeAdjustManager.SetResize();
        }

        protected override void OnDisappearing()
        {
            WindowSoftInputModeAdjustManager.SetPan();
        }

        internal void OnButtonClicked(object sender, EventArgs e)
        {
            // Toggles the flag rather than setting it, so a second click undoes the first.
            if (_viewModel != null)
                _viewModel.HasDateSelected = !_viewModel.HasDateSelected;
        }

        public void OnCalendarBuilt(ICalendarWrapper calendarWrapper)
        {
            _appCenterEventTraker.TrackUIUsage(UiUsage.CalendarOpened);
            _logger.Debug("Executing OnCalendarBuilt");
            Ensure.ArgumentNotNull(calendarWrapper, nameof(calendarWrapper));
            // Clearing first keeps a single calendar in the container when the calendar is built
            // again.
            CalendarContainer.Children.Clear();
            CalendarContainer.Children.Add((View)calendarWrapper.Calendar);
        }

        internal void TapSaveCommand(object sender, EventArgs e)
        {
            _appCenterEventTraker.TrackUIUsage(UiUsage.CreateAppointmentButtonClick);
            // With no date selected the tap is only tracked and nothing is saved.
            if (_viewModel.HasDateSelected)
            {
                _logger.Debug("Executing TapSaveCommand");
                var data = new AppointmentItem
                {
                    SurveyId = _currentUser.SurveyId,
                    SamplingPointId = _currentUser.SamplingPointId,
                    AddressId = _currentUser.AddressId,
                    AppointmentDate = CreateDateTime(_viewModel.SelectedDate, StartTimeHour.Text, StartTimeMinute.Text),
                    AppointmentEndDate = CreateDateTime(_viewModel.SelectedDate, FinishTimeHour.Text, FinishTimeMinute.Text)
                };
                SaveCommand.Execute(data);
            }
        }

        internal static DateTime CreateDateTime(DateTime selectedDay,
            string selectedHour,
            string selectedMinute)
        {
            // Hour "9" and minute "30" on the selected day give 09:30:00, with seconds left at 0.
            // int.Parse throws on empty or non-numeric text.
            return new DateTime(
                selectedDay.Year,
                selectedDay.Month,
                selectedDay.Day,
                int.Parse(selectedHour, CultureInfo.InvariantCulture),
                int.Parse(selectedMinute, CultureInfo.InvariantCulture),
                default);
        }

        public void OnSave(bool result)
        {
            _logger.Debug("Executing OnSave");
            Ensure.ArgumentNotNull(result, nameof(result));
            // True maps to Success with the text "Success"; false maps to Error with the localized
            // save-error message.
            var viewResult = new ViewResult(
                result ? ViewResultType.Success : ViewResultType.Error,
                result ? "Success" : Nfield.Capi.Client.Forms.Resources.StringResources.create_appointment_save_error);
            // The pop is started but not awaited, so OnSave returns before navigation completes.
            _mainNavigationPage.PopAsync(viewResult, false).ConfigureAwait(false);
        }

        internal void OnExpandableAreaPropertieChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            // Only a change to IsTabStop, compared ordinally, starts the animation; every other
            // property change is ignored.
            if (_viewModel != null && e.PropertyName.Equals("IsTabStop", StringComparison.Ordinal))
            {
                _animationHelper.AnimateExpandableArea(
                    ExpandableAreaContainer,
                    ExpandableAreaItems,
                    _expandableAreaHeight);
            }
        }

        internal void OnMinuteTextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateNumber(sender, e, 59);
        }

        internal void OnHourTextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateNumber(sender, e, 23);
        }

        /// <summary>
        /// With max 59: "75" restores the previous text, "abc", "" or "-3" become "0", and "007"
        /// becomes "7". Writing Text can raise TextChanged again, but normalized text parses back
        /// to itself and is left unchanged.
        /// </summary>
        internal static void ValidateNumber(object sender, TextChangedEventArgs e, int maxNumber)
        {
            bool isNumeric = int.TryParse(
                e.NewTextValue,
                out int result);
            // Assumes the sender is an Entry; any other sender makes entry null.
            var entry = sender as Entry;
            if (!isNumeric || result < 0)
            {
                entry.Text = MinValue;
            }
            else if (result > maxNumber)
            {
                entry.Text = e.OldTextValue;
            }
            else
            {
                entry.Text = result.ToString(CultureInfo.InvariantCulture);
            }
        }

        internal void OnExpandButtonClicked(object sender, EventArgs e)
        {
            // Nothing is rendered when the view model or its expandable items are missing or
            // empty.
            if (_viewModel != null
                && _viewModel.CalendarItemData.ExpandableAreaItems != null
                && _viewModel.CalendarItemData.ExpandableAreaItems.Count > 0)
            {
                // The returned height is kept for the animation, and the refreshed status replaces
                // CalendarItemData.
                _expandableAreaHeight = Nfield.Capi.Client.Forms.ViewModels.SharedContent.ExpandableModelUtils
                    .RenderExpandableArea(ExpandableAreaItems, _viewModel.CalendarItemData);
                _viewModel.CalendarItemData = Nfield.Capi.Client.Forms.ViewModels.SharedContent.ExpandableModelUtils
                    .RefreshExpandableStatus(_viewModel.CalendarItemData);
            }
        }
    }
}
