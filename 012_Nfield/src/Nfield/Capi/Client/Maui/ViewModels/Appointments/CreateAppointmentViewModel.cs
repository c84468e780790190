using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Maui.ViewModels.SharedContent;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Models.CustomComponents;
using Nfield.Capi.Client.Maui.App.Resources;
using TordeRia;
using Serilog;
using Xamarin.Plugin.Calendar.Enums;
using Xamarin.Plugin.Calendar.Models;

namespace Nfield.Capi.Client.Maui.ViewModels.Appointments
{
    /// <summary>
    /// Calendar view model: groups appointments by calendar day in Events and fills
    /// CalendarItemData with the selected day's count and time slots.
    /// </summary>
    public class CreateAppointmentViewModel : BaseViewModel
    {
        private DateTime _monthYear = DateTime.Today;
        private DateTime _selectedDate = DateTime.Today;
        private DateTime _initialSelectedTime = DateTime.Now;
        private CalendarItem _calendarItemData;

        private CultureInfo _culture = CultureInfo.InvariantCulture;
        private readonly ILogger _logger;
        /// <summary>
        /// Captured once in the constructor, so "today" stays the day the view model was created
        /// even if it lives past midnight.
        /// </summary>
        internal readonly DateTime _today;
        private bool _hasDateSelected;

        public CalendarItem CalendarItemData
        {
            get => _calendarItemData;
            set
            {
                _calendarItemData = value;
                OnPropertyChanged(nameof(CalendarItemData));
            }
        }

        public DateTime MonthYear 
        {
            get => _monthYear;
            set => SetProperty(ref _monthYear, value);
        }

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set => SetProperty(ref _selectedDate, value);
        }

        public DateTime InitialSelectedTime
        {
            get => _initialSelectedTime;
            set => SetProperty(ref _initialSelectedTime, value);
        }


        public CultureInfo Culture
        {
            get => _culture;
            set => SetProperty(ref _culture, value);
        }

        public bool HasDateSelected
        {
            get => _hasDateSelected;
            set => SetProperty(ref _hasDateSelected, value);
        }

        public CreateAppointmentViewModel(ILogger logger)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            _logger = logger;
            _today = DateTime.Today;

            Culture = CultureInfo.CurrentCulture;

            MonthYear = _today;

            Events = new EventCollection();

            LoadingText = StringResources.create_appointment_loading;

            _calendarItemData = new CalendarItem();
            _calendarItemData.ExpandableAreaTitle = StringResources.create_appointment_expandable_area_title;
            _calendarItemData.DayInfoText = StringResources.create_appointment_empty_day;
            _calendarItemData.ExpandableAreaType = ExpandableType.FullItem;
            CalendarItemData = _calendarItemData;
        }

        /// <summary>
        /// Rebuilds Events from scratch on every call, so repeated loads do not duplicate entries.
        /// </summary>
        public void LoadCalendarEvents(IGetAppointmentsFunction getAppointmentsFunction)
        {
            Ensure.ArgumentNotNull(getAppointmentsFunction, nameof(getAppointmentsFunction));

            _logger.Debug("Loading  Calendar Events");
            Events.Clear();
            var addresses = getAppointmentsFunction.Execute();
            foreach (var address in addresses)
            {
                // Addresses without an appointment are skipped; one with a start but no end date
                // throws on AppointmentEndDate.Value.
                if (!address.AppointmentDate.HasValue)
                {
                    continue;
                }
                var appointment = address.AppointmentDate.Value;
                var appointmentEnd = address.AppointmentEndDate.Value;
                // Events are keyed by the date part of the stored value, while the shown start and
                // end times are converted with ToLocalTime.
                var localTime = appointment.Date;
                if (!Events.ContainsKey(localTime))
                {
                    Events[localTime] = new ObservableCollection<EventModel>();
                }
                (Events[localTime] as ICollection<EventModel>).Add(new EventModel
                {
                    Name =  address.Details,
                    Description = string.Concat(address.SurveyName, ": ", address.SamplingPointName),
                    Starting =  appointment.ToLocalTime(),
                    Ending = appointmentEnd.ToLocalTime()
                });
            }

            // Reset first so the empty-day text shows when today has no appointments.
            _calendarItemData.DayInfoText = StringResources.create_appointment_empty_day;
            if (Events.ContainsKey(_today))
            {
                _calendarItemData.ExpandableAreaItems =
                    GenerateExpandableItems(Events[_today] as ICollection<EventModel>);
                _calendarItemData.DayInfoText = $"{Events[_today].Count} {StringResources.create_appointment_amount_day}";
            }

            CalendarItemData = _calendarItemData;
        }

        /// <summary>
        /// Produces two entries per event: a time-range row and a row holding its two-digit
        /// position. Null or empty input gives an empty list.
        /// </summary>
        private static IList<ListExpandableAreaItem> GenerateExpandableItems(ICollection<EventModel> daySelectedEvents)
        {
            if (daySelectedEvents == null || daySelectedEvents.Count == 0)
            {
                return new List<ListExpandableAreaItem>();
            }

            var expandableItems = new List<ListExpandableAreaItem>();

            var index = 0;

            foreach (var evt in daySelectedEvents)
            {
                index++;
                expandableItems.Add(new ListExpandableAreaItem {
                    Name = $"{evt.Starting.ToString("HH:mm", CultureInfo.InvariantCulture)} - {evt.Ending.ToString("HH:mm", CultureInfo.InvariantCulture)}",
                    MainDescription = evt.Name,
                    Image = ImageSource.FromFile("ic_action_alarm.png")
                });

                // Pads the 1-based position to two digits: 3 becomes "03", 12 stays "12".
                expandableItems.Add(new ListExpandableAreaItem
                {
                    Name = index < 10 ? $"0{index}": index.ToString(CultureInfo.InvariantCulture),
                });

              
            }

            return expandableItems;
        }

        public EventCollection Events { get;  }



        /// <summary>
        /// A new Command is created on each get; the bound view keeps whichever instance it read.
        /// </summary>
        public ICommand DayTappedCommand
        {
            get
            {
                return new Command<DateTime>(date =>
                {
                    DayTapped(date);
                });
            }
        }

        /// <summary>
        /// Shows the tapped day's appointments, or the empty-day text and a null list when that day
        /// has none.
        /// </summary>
        private void DayTapped(DateTime date)
        {
            _logger.Debug($"DayTapped: {date}");
            SelectedDate = date;
            if (_calendarItemData.ExpandableAreaItems != null)
            {
                _calendarItemData.ExpandableAreaItems.Clear();
            }
            if (Events.ContainsKey(date))
            {
                _calendarItemData.ExpandableAreaItems =
                    GenerateExpandableItems(Events[date] as ICollection<EventModel>);
                _calendarItemData.DayInfoText = $"{Events[date].Count} {StringResources.create_appointment_amount_day}";
            }
            else
            {
                _calendarItemData.ExpandableAreaItems = null;
                _calendarItemData.DayInfoText = StringResources.create_appointment_empty_day;
            }
            // When the area is already expanded, RefreshExpandableStatus is called to refresh it
            // for the new items; otherwise the same instance is reassigned to raise the change
            // notification.
            if (_calendarItemData.ExpandableAreaExpanded)
            {
                CalendarItemData = _calendarItemData.RefreshExpandableStatus();
            }
            else
            {
                CalendarItemData = _calendarItemData;
            }
        }
    }
}
