/*
 * Builds the calendar shown when creating an appointment. The constructor configures one calendar
 * control from application resources, and Build fills it with data from a
 * CreateAppointmentViewModel. Build puts the control inside a CalendarWrapper, so callers receive
 * it only as an IView. Every Build call on the same builder reuses and overwrites that single
 * control rather than creating a new one.
 */
using Nfield.Capi.Client.Maui.ViewModels.Appointments;
using Plugin.Maui.Calendar.Controls;
using TordeRia;
using TordeRia.DependencyInjection;

using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Maui.Views.CustomComponents;


[Binding(typeof(ICalendarBuilder), Behavior = BindingBehavior.Factory)]
public class CalendarBuilder : ICalendarBuilder
{
    #region Fields

    /// <summary>
    /// Created once per builder and shared by every wrapper this builder returns.
    /// </summary>
    private Plugin.Maui.Calendar.Controls.Calendar CalendarControl;

    #endregion


    #region Constructors

    [SuppressMessage("Maintainability", "MA0051:Method is too long", Justification = "Single object initializer")]
    public CalendarBuilder()
    {
        // All colors, sizes and styles come from Application.Current resources, so building this
        // needs a running application that defines these keys with matching types. Swiping, the
        // footer and days from other months are turned off, day titles show one character, and the
        // header uses CalendarHeader.
        CalendarControl = new Plugin.Maui.Calendar.Controls.Calendar
        {
            AnimateCalendar = true,
            BackgroundColor = (Color)Application.Current!.Resources["PrimaryLight"],
            Culture = System.Globalization.CultureInfo.CurrentCulture,
            DaysTitleColor = (Color)Application.Current!.Resources["PrimaryText"],
            DayViewCornerRadius = (int)Application.Current!.Resources["CalendarDayViewCornerRadius"],
            DayViewSize = (int)Application.Current!.Resources["CalendarDayViewSize"],
            DaysLabelStyle = (Style)Application.Current!.Resources["LabelCalendarDays"],
            DaysTitleHeight = (int)Application.Current!.Resources["CalendarDaysTitleHeight"],
            DaysTitleLabelStyle = (Style)Application.Current!.Resources["LabelCalendarDays"],
            DaysTitleMaximumLength = Plugin.Maui.Calendar.Enums.DaysTitleMaxLength.OneChar,
            DeselectedDayTextColor = (Color)Application.Current!.Resources["PrimaryText"],
            DisableSwipeDetection = false,
            EventIndicatorColor = (Color)Application.Current!.Resources["Highlight"],
            EventIndicatorSelectedColor = (Color)Application.Current!.Resources["Highlight"],
            EventIndicatorSelectedTextColor = (Color)Application.Current!.Resources["PrimaryLightText"],
            EventIndicatorTextColor = (Color)Application.Current!.Resources["PrimaryText"],
            EventIndicatorType = Plugin.Maui.Calendar.Enums.EventIndicatorType.BottomDot,
            FooterSectionVisible = false,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            MonthLabelColor = (Color)Application.Current!.Resources["PrimaryText"],
            OtherMonthDayColor = (Color)Application.Current!.Resources["AccentLightText"],
            OtherMonthDayIsVisible = false,
            SelectedDateColor = (Color)Application.Current!.Resources["PrimaryText"],
            SelectedDateTextFormat = "ddd, dd MMM yyyy",
            SelectedDayBackgroundColor = (Color)Application.Current!.Resources["AccentDark"],
            SelectedDayTextColor = (Color)Application.Current!.Resources["PrimaryLightText"],
            SwipeToChangeMonthEnabled = false,
            SwipeUpToHideEnabled = false,
            TodayFillColor = (Color)Application.Current!.Resources["PrimaryLight"],
            TodayOutlineColor = (Color)Application.Current!.Resources["PrimaryText"],
            HeaderSectionTemplate = new CalendarHeader(),
            VerticalOptions = LayoutOptions.FillAndExpand,
            YearLabelColor = (Color)Application.Current!.Resources["PrimaryText"],
        };
    }

    #endregion


    #region Implementation of ICalendarBuilder

    /// <inheritdoc />
    public ICalendarWrapper Build(CreateAppointmentViewModel viewModel)
    {
        Ensure.ArgumentNotNull(viewModel, nameof(viewModel));

        // Month and Year are taken from MonthYear, so the calendar opens on the view model's month
        // and year, not on the selected date's month.
        CalendarControl.Month = viewModel.MonthYear.Month;
        CalendarControl.Year = viewModel.MonthYear.Year;
        CalendarControl.SelectedDate = viewModel.SelectedDate;
        // The calendar shows the view model's events directly, and taps on a day run the view
        // model's command.
        CalendarControl.Events = viewModel.Events;
        CalendarControl.DayTappedCommand = viewModel.DayTappedCommand;

        // Each call returns a new wrapper around the same calendar control.
        return new CalendarWrapper(CalendarControl);
    }

    #endregion
}
