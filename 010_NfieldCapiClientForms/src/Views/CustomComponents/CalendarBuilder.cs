/*
 * Builds a month calendar control from the appointment view model and returns it inside a wrapper.
 * The control's date-tap command, events, displayed month and selected date come from the view
 * model. Its colours, sizes and label styles are read by key from the application resources. The
 * builder is registered as a singleton for ICalendarBuilder.
 */
using Nfield.Capi.Client.Forms.ViewModels.Appointments;
using TordeRia;
using TordeRia.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Plugin.Calendar.Controls;
using Xamarin.Plugin.Calendar.Enums;

namespace Nfield.Capi.Client.Forms.Views.CustomComponents
{
    [Binding(typeof(ICalendarBuilder), Behavior = BindingBehavior.Singleton)]
    public class CalendarBuilder : ICalendarBuilder
    {
        public ICalendarWrapper Build(CreateAppointmentViewModel viewModel)
        {
            // A null view model fails here, before any resource lookups run.
            Ensure.ArgumentNotNull(viewModel, nameof(viewModel));

            // Each resource lookup is cast directly. A key that is missing, or a value of the
            // wrong type (for example a double where int is expected), throws instead of falling
            // back to a default.
            var calendar = new Calendar
            {
                AnimateCalendar = true,
                BackgroundColor = (Color)Application.Current.Resources["PrimaryLight"],
                Culture = System.Globalization.CultureInfo.CurrentCulture,
                DayTappedCommand = viewModel.DayTappedCommand,
                DaysTitleColor = (Color)Application.Current.Resources["PrimaryText"],
                DayViewCornerRadius = (int)Application.Current.Resources["CalendarDayViewCornerRadius"],
                DayViewSize = (int)Application.Current.Resources["CalendarDayViewSize"],
                DaysLabelStyle = (Style)Application.Current.Resources["LabelCalendarDays"],
                DaysTitleHeight = (int)Application.Current.Resources["CalendarDaysTitleHeight"],
                DaysTitleLabelStyle = (Style)Application.Current.Resources["LabelCalendarDays"],
                DaysTitleMaximumLength = DaysTitleMaxLength.OneChar,
                DeselectedDayTextColor = (Color)Application.Current.Resources["PrimaryText"],
                DisableSwipeDetection = false,
                EventIndicatorColor = (Color)Application.Current.Resources["Highlight"],
                EventIndicatorSelectedColor = (Color)Application.Current.Resources["Highlight"],
                EventIndicatorSelectedTextColor = (Color)Application.Current.Resources["PrimaryLightText"],
                EventIndicatorTextColor = (Color)Application.Current.Resources["PrimaryText"],
                EventIndicatorType = EventIndicatorType.BottomDot,
                Events = viewModel.Events,
                FooterSectionVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MonthLabelColor = (Color)Application.Current.Resources["PrimaryText"],
                MonthYear = viewModel.MonthYear,
                OtherMonthDayColor = (Color)Application.Current.Resources["AccentLightText"],
                OtherMonthDayIsVisible = false,
                SelectedDate = viewModel.SelectedDate,
                SelectedDateColor = (Color)Application.Current.Resources["PrimaryText"],
                SelectedDateTextFormat = "ddd, dd MMM yyyy",
                SelectedDayBackgroundColor = (Color)Application.Current.Resources["AccentDark"],
                SelectedDayTextColor = (Color)Application.Current.Resources["PrimaryLightText"],
                SwipeToChangeMonthEnabled = false,
                SwipeUpToHideEnabled = false,
                TodayFillColor = (Color)Application.Current.Resources["PrimaryLight"],
                TodayOutlineColor = (Color)Application.Current.Resources["PrimaryText"],
                HeaderSectionTemplate = new CalendarHeader(),
                VerticalOptions = LayoutOptions.FillAndExpand,
                YearLabelColor = (Color)Application.Current.Resources["PrimaryText"],
            };

            return new CalendarWrapper(calendar);
        }
    }
}
