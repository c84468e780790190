// Stand-in for Plugin.Maui.Calendar.Controls.Calendar: a month view built from MAUI controls. It
// shows the header template (bound to the calendar itself), a row of weekday titles and a button
// for each day of Month/Year; days with Events are marked, a tap selects the day and runs
// DayTappedCommand with its date, and the previous/next commands change the month.
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Maui.Calendar.Enums;
using Plugin.Maui.Calendar.Models;

namespace Plugin.Maui.Calendar.Controls
{
    public class Calendar : ContentView
    {
        private static BindableProperty Create<T>(string name, T defaultValue = default, bool redraws = false) =>
            BindableProperty.Create(name, typeof(T), typeof(Calendar), defaultValue,
                propertyChanged: redraws ? (b, o, n) => ((Calendar)b).Render() : null);

        public static readonly BindableProperty MonthProperty = Create(nameof(Month), DateTime.Today.Month, true);
        public static readonly BindableProperty YearProperty = Create(nameof(Year), DateTime.Today.Year, true);
        public static readonly BindableProperty SelectedDateProperty = Create<DateTime?>(nameof(SelectedDate), null, true);
        public static readonly BindableProperty EventsProperty = Create<EventCollection>(nameof(Events), null, true);
        public static readonly BindableProperty CultureProperty = Create(nameof(Culture), CultureInfo.CurrentCulture, true);
        public static readonly BindableProperty DayTappedCommandProperty = Create<ICommand>(nameof(DayTappedCommand));
        public static readonly BindableProperty HeaderSectionTemplateProperty = Create<DataTemplate>(nameof(HeaderSectionTemplate), null, true);
        /// <summary>
        /// ShowMonthPicker, FooterSectionVisible, AnimateCalendar and the swipe properties are only
        /// stored in this stub and nothing reads them, while the plugin uses them for its month
        /// picker, footer, animation and swipe gestures.
        /// </summary>
        public static readonly BindableProperty ShowMonthPickerProperty = Create(nameof(ShowMonthPicker), true);
        public static readonly BindableProperty FooterSectionVisibleProperty = Create(nameof(FooterSectionVisible), true);
        public static readonly BindableProperty AnimateCalendarProperty = Create(nameof(AnimateCalendar), true);
        public static readonly BindableProperty DisableSwipeDetectionProperty = Create(nameof(DisableSwipeDetection), false);
        public static readonly BindableProperty SwipeToChangeMonthEnabledProperty = Create(nameof(SwipeToChangeMonthEnabled), true);
        public static readonly BindableProperty SwipeUpToHideEnabledProperty = Create(nameof(SwipeUpToHideEnabled), true);
        public static readonly BindableProperty OtherMonthDayIsVisibleProperty = Create(nameof(OtherMonthDayIsVisible), true, true);
        public static readonly BindableProperty DaysTitleMaximumLengthProperty = Create(nameof(DaysTitleMaximumLength), DaysTitleMaxLength.ThreeChars, true);
        public static readonly BindableProperty EventIndicatorTypeProperty = Create(nameof(EventIndicatorType), Enums.EventIndicatorType.BottomDot, true);
        public static readonly BindableProperty SelectedDateTextFormatProperty = Create(nameof(SelectedDateTextFormat), "d MMM yyyy");
        public static readonly BindableProperty DayViewSizeProperty = Create(nameof(DayViewSize), 40d, true);
        public static readonly BindableProperty DayViewCornerRadiusProperty = Create(nameof(DayViewCornerRadius), 20f, true);
        public static readonly BindableProperty DaysTitleHeightProperty = Create(nameof(DaysTitleHeight), 30d, true);
        public static readonly BindableProperty DaysLabelStyleProperty = Create<Style>(nameof(DaysLabelStyle), null, true);
        public static readonly BindableProperty DaysTitleLabelStyleProperty = Create<Style>(nameof(DaysTitleLabelStyle), null, true);
        public static readonly BindableProperty DaysTitleColorProperty = Create(nameof(DaysTitleColor), Colors.Black, true);
        public static readonly BindableProperty DeselectedDayTextColorProperty = Create(nameof(DeselectedDayTextColor), Colors.Black, true);
        public static readonly BindableProperty OtherMonthDayColorProperty = Create(nameof(OtherMonthDayColor), Colors.Gray, true);
        /// <summary>
        /// MonthLabelColor, YearLabelColor, SelectedDateColor and SelectedDateTextFormat are never
        /// read here, so this stub draws no footer with the selected date, unlike the plugin.
        /// </summary>
        public static readonly BindableProperty MonthLabelColorProperty = Create(nameof(MonthLabelColor), Colors.Black);
        public static readonly BindableProperty YearLabelColorProperty = Create(nameof(YearLabelColor), Colors.Black);
        public static readonly BindableProperty SelectedDateColorProperty = Create(nameof(SelectedDateColor), Colors.Black);
        public static readonly BindableProperty SelectedDayBackgroundColorProperty = Create(nameof(SelectedDayBackgroundColor), Colors.LightBlue, true);
        public static readonly BindableProperty SelectedDayTextColorProperty = Create(nameof(SelectedDayTextColor), Colors.White, true);
        public static readonly BindableProperty TodayFillColorProperty = Create(nameof(TodayFillColor), Colors.Transparent, true);
        public static readonly BindableProperty TodayOutlineColorProperty = Create(nameof(TodayOutlineColor), Colors.Blue, true);
        public static readonly BindableProperty EventIndicatorColorProperty = Create(nameof(EventIndicatorColor), Colors.Red, true);
        /// <summary>
        /// EventIndicatorSelectedColor and EventIndicatorSelectedTextColor are never read here, so
        /// a selected day with events takes the plain selected colours.
        /// </summary>
        public static readonly BindableProperty EventIndicatorSelectedColorProperty = Create(nameof(EventIndicatorSelectedColor), Colors.Red, true);
        public static readonly BindableProperty EventIndicatorTextColorProperty = Create(nameof(EventIndicatorTextColor), Colors.Black, true);
        public static readonly BindableProperty EventIndicatorSelectedTextColorProperty = Create(nameof(EventIndicatorSelectedTextColor), Colors.White, true);

        public Calendar()
        {
            PrevLayoutUnitCommand = new Command(() => ShowMonth(new DateTime(Year, Month, 1).AddMonths(-1)));
            NextLayoutUnitCommand = new Command(() => ShowMonth(new DateTime(Year, Month, 1).AddMonths(1)));
            Render();
        }

        public int Month { get => (int)GetValue(MonthProperty); set => SetValue(MonthProperty, value); }
        public int Year { get => (int)GetValue(YearProperty); set => SetValue(YearProperty, value); }
        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
        public EventCollection Events { get => (EventCollection)GetValue(EventsProperty); set => SetValue(EventsProperty, value); }
        public CultureInfo Culture { get => (CultureInfo)GetValue(CultureProperty); set => SetValue(CultureProperty, value); }
        public ICommand DayTappedCommand { get => (ICommand)GetValue(DayTappedCommandProperty); set => SetValue(DayTappedCommandProperty, value); }
        public DataTemplate HeaderSectionTemplate { get => (DataTemplate)GetValue(HeaderSectionTemplateProperty); set => SetValue(HeaderSectionTemplateProperty, value); }
        public bool ShowMonthPicker { get => (bool)GetValue(ShowMonthPickerProperty); set => SetValue(ShowMonthPickerProperty, value); }
        public bool FooterSectionVisible { get => (bool)GetValue(FooterSectionVisibleProperty); set => SetValue(FooterSectionVisibleProperty, value); }
        public bool AnimateCalendar { get => (bool)GetValue(AnimateCalendarProperty); set => SetValue(AnimateCalendarProperty, value); }
        public bool DisableSwipeDetection { get => (bool)GetValue(DisableSwipeDetectionProperty); set => SetValue(DisableSwipeDetectionProperty, value); }
        public bool SwipeToChangeMonthEnabled { get => (bool)GetValue(SwipeToChangeMonthEnabledProperty); set => SetValue(SwipeToChangeMonthEnabledProperty, value); }
        public bool SwipeUpToHideEnabled { get => (bool)GetValue(SwipeUpToHideEnabledProperty); set => SetValue(SwipeUpToHideEnabledProperty, value); }
        public bool OtherMonthDayIsVisible { get => (bool)GetValue(OtherMonthDayIsVisibleProperty); set => SetValue(OtherMonthDayIsVisibleProperty, value); }
        public DaysTitleMaxLength DaysTitleMaximumLength { get => (DaysTitleMaxLength)GetValue(DaysTitleMaximumLengthProperty); set => SetValue(DaysTitleMaximumLengthProperty, value); }
        public EventIndicatorType EventIndicatorType { get => (EventIndicatorType)GetValue(EventIndicatorTypeProperty); set => SetValue(EventIndicatorTypeProperty, value); }
        public string SelectedDateTextFormat { get => (string)GetValue(SelectedDateTextFormatProperty); set => SetValue(SelectedDateTextFormatProperty, value); }
        public double DayViewSize { get => (double)GetValue(DayViewSizeProperty); set => SetValue(DayViewSizeProperty, value); }
        public float DayViewCornerRadius { get => (float)GetValue(DayViewCornerRadiusProperty); set => SetValue(DayViewCornerRadiusProperty, value); }
        public double DaysTitleHeight { get => (double)GetValue(DaysTitleHeightProperty); set => SetValue(DaysTitleHeightProperty, value); }
        public Style DaysLabelStyle { get => (Style)GetValue(DaysLabelStyleProperty); set => SetValue(DaysLabelStyleProperty, value); }
        public Style DaysTitleLabelStyle { get => (Style)GetValue(DaysTitleLabelStyleProperty); set => SetValue(DaysTitleLabelStyleProperty, value); }
        public Color DaysTitleColor { get => (Color)GetValue(DaysTitleColorProperty); set => SetValue(DaysTitleColorProperty, value); }
        public Color DeselectedDayTextColor { get => (Color)GetValue(DeselectedDayTextColorProperty); set => SetValue(DeselectedDayTextColorProperty, value); }
        public Color OtherMonthDayColor { get => (Color)GetValue(OtherMonthDayColorProperty); set => SetValue(OtherMonthDayColorProperty, value); }
        public Color MonthLabelColor { get => (Color)GetValue(MonthLabelColorProperty); set => SetValue(MonthLabelColorProperty, value); }
        public Color YearLabelColor { get => (Color)GetValue(YearLabelColorProperty); set => SetValue(YearLabelColorProperty, value); }
        public Color SelectedDateColor { get => (Color)GetValue(SelectedDateColorProperty); set => SetValue(SelectedDateColorProperty, value); }
        public Color SelectedDayBackgroundColor { get => (Color)GetValue(SelectedDayBackgroundColorProperty); set => SetValue(SelectedDayBackgroundColorProperty, value); }
        public Color SelectedDayTextColor { get => (Color)GetValue(SelectedDayTextColorProperty); set => SetValue(SelectedDayTextColorProperty, value); }
        public Color TodayFillColor { get => (Color)GetValue(TodayFillColorProperty); set => SetValue(TodayFillColorProperty, value); }
        public Color TodayOutlineColor { get => (Color)GetValue(TodayOutlineColorProperty); set => SetValue(TodayOutlineColorProperty, value); }
        public Color EventIndicatorColor { get => (Color)GetValue(EventIndicatorColorProperty); set => SetValue(EventIndicatorColorProperty, value); }
        public Color EventIndicatorSelectedColor { get => (Color)GetValue(EventIndicatorSelectedColorProperty); set => SetValue(EventIndicatorSelectedColorProperty, value); }
        public Color EventIndicatorTextColor { get => (Color)GetValue(EventIndicatorTextColorProperty); set => SetValue(EventIndicatorTextColorProperty, value); }
        public Color EventIndicatorSelectedTextColor { get => (Color)GetValue(EventIndicatorSelectedTextColorProperty); set => SetValue(EventIndicatorSelectedTextColorProperty, value); }

        /// <summary>The shown month's name, for the header.</summary>
        public string LayoutUnitText => (Culture ?? CultureInfo.CurrentCulture).DateTimeFormat.GetMonthName(Month);

        public ICommand PrevLayoutUnitCommand { get; }
        public ICommand NextLayoutUnitCommand { get; }

        private void ShowMonth(DateTime firstOfMonth)
        {
            Year = firstOfMonth.Year;
            Month = firstOfMonth.Month;
        }

        private bool HasEvents(DateTime date) =>
            Events != null && Events.TryGetValue(date.Date, out ICollection dayEvents) && dayEvents != null && dayEvents.Count > 0;

        private void Render()
        {
            OnPropertyChanged(nameof(LayoutUnitText));

            var culture = Culture ?? CultureInfo.CurrentCulture;
            var layout = new VerticalStackLayout();
            if (HeaderSectionTemplate?.CreateContent() is View header)
            {
                header.BindingContext = this;
                layout.Children.Add(header);
            }

            var grid = new Grid();
            for (var column = 0; column < 7; column++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            }
            grid.RowDefinitions.Add(new RowDefinition(new GridLength(DaysTitleHeight)));

            var firstDay = (int)culture.DateTimeFormat.FirstDayOfWeek;
            for (var column = 0; column < 7; column++)
            {
                var name = culture.DateTimeFormat.GetAbbreviatedDayName((DayOfWeek)((firstDay + column) % 7));
                var length = (int)DaysTitleMaximumLength;
                var title = new Label
                {
                    Text = length > 0 && name.Length > length ? name.Substring(0, length) : name,
                    TextColor = DaysTitleColor,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                if (DaysTitleLabelStyle != null)
                {
                    title.Style = DaysTitleLabelStyle;
                }
                grid.Add(title, column, 0);
            }

            var first = new DateTime(Year, Month, 1);
            var offset = ((int)first.DayOfWeek - firstDay + 7) % 7;
            var start = first.AddDays(-offset);
            for (var week = 0; week < 6; week++)
            {
                grid.RowDefinitions.Add(new RowDefinition(new GridLength(DayViewSize)));
                for (var column = 0; column < 7; column++)
                {
                    var date = start.AddDays(week * 7 + column);
                    var inMonth = date.Month == Month;
                    if (!inMonth && !OtherMonthDayIsVisible)
                    {
                        continue;
                    }
                    grid.Add(CreateDayView(date, inMonth), column, week + 1);
                }
            }

            layout.Children.Add(grid);
            Content = layout;
        }

        private View CreateDayView(DateTime date, bool inMonth)
        {
            var selected = SelectedDate?.Date == date;
            var hasEvents = HasEvents(date);
            // In this stub TopDot and BottomDot both put the dot under the day number, while the
            // plugin draws a TopDot above it.
            var day = new Button
            {
                Text = date.Day.ToString(CultureInfo.InvariantCulture) +
                       (hasEvents && EventIndicatorType != EventIndicatorType.Background ? "\n\u2022" : string.Empty),
                AutomationId = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                CornerRadius = (int)DayViewCornerRadius,
                WidthRequest = DayViewSize,
                HeightRequest = DayViewSize,
                BorderWidth = date == DateTime.Today ? 1 : 0,
                BorderColor = TodayOutlineColor,
                TextColor = selected ? SelectedDayTextColor : !inMonth ? OtherMonthDayColor : hasEvents ? EventIndicatorTextColor : DeselectedDayTextColor,
                BackgroundColor = selected ? SelectedDayBackgroundColor
                    : hasEvents && EventIndicatorType == EventIndicatorType.Background ? EventIndicatorColor
                    : date == DateTime.Today ? TodayFillColor : Colors.Transparent,
            };
            if (DaysLabelStyle != null && DaysLabelStyle.TargetType.IsAssignableFrom(typeof(Button)))
            {
                day.Style = DaysLabelStyle;
            }
            day.Clicked += (sender, args) =>
            {
                SelectedDate = date;
                if (DayTappedCommand?.CanExecute(date) == true)
                {
                    DayTappedCommand.Execute(date);
                }
            };
            return day;
        }
    }
}
