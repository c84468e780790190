/*
 * Backs an appointment calendar. LoadCalendarEvents rebuilds Events from the addresses the
 * appointments function returns, one list per local day, then shows the rows for the day captured
 * at construction. DayTappedCommand forwards a tapped date to DayTapped, which looks up that day's
 * list, turns it into numbered rows through GenerateEventItems and writes them with a count text.
 * Both paths change the one CalendarModel built in the constructor and reassign it so bound views
 * refresh. Until LoadCalendarEvents runs, Events is empty and every tap shows the empty-day text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Maui.App.Models.CalendarControls;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Models.CustomComponents;
using Nfield.Capi.Client.Maui.App.Resources;
using Plugin.Maui.Calendar.Models;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Maui.ViewModels.Appointments
{
    /// <summary>
    /// Calendar view model: groups appointments by calendar day in Events and fills
    /// CalendarData with the selected day's count and appointments.
    /// </summary>
    public class CreateAppointmentViewModel : BaseViewModel
    {
        private DateTime _monthYear = DateTime.Today;
        private DateTime _selectedDate = DateTime.Today;
        /// <summary>
        /// Captured once at construction; nothing in this class updates it.
        /// </summary>
        private DateTime _initialSelectedTime = DateTime.Now;
        private CalendarModel _calendarData;

        private CultureInfo _culture = CultureInfo.InvariantCulture;
        private readonly ILogger _logger;
        /// <summary>
        /// Fixed in the constructor, so a page kept open past midnight still treats the
        /// construction day as today when loading.
        /// </summary>
        internal readonly DateTime _today;
        private bool _hasDateSelected;

        public CalendarModel CalendarData
        {
            get => _calendarData;
            set
            {
                _calendarData = value;
                OnPropertyChanged(nameof(CalendarData));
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

            // Replaces the invariant default with the device culture for bound views; the row
            // times built below ignore it.
            Culture = CultureInfo.CurrentCulture;

            MonthYear = _today;

            Events = new EventCollection();

            LoadingText = StringResources.create_appointment_loading;

            // Built before any load so the view has the empty-day text at once; later updates
            // mutate this same instance.
            _calendarData = new CalendarModel();
            _calendarData.DayInfoText = StringResources.create_appointment_empty_day;
            CalendarData = _calendarData;
        }

        public void LoadCalendarEvents(IGetAppointmentsFunction getAppointmentsFunction)
        {
            Ensure.ArgumentNotNull(getAppointmentsFunction, nameof(getAppointmentsFunction));

            _logger.Debug("Loading  Calendar Events");
            // Cleared first so a repeated load does not add the same appointments twice.
            Events.Clear();
            var addresses = getAppointmentsFunction.Execute();
            foreach (var address in addresses)
            {
                // Addresses without an appointment are skipped; one with a start but no end date
                // uses its start as its end.
                if (!address.AppointmentDate.HasValue)
                {
                    continue;
                }
                var appointment = address.AppointmentDate.Value;
                var appointmentEnd = address.AppointmentEndDate ?? appointment;
                // Events are keyed by the local date, matching the shown start and end times,
                // which are converted with ToLocalTime.
                var localTime = appointment.ToLocalTime().Date;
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

            // Only the text is reset here; when today has no entries, CalendarEventItems keeps
            // whatever rows it held before.
            _calendarData.DayInfoText = StringResources.create_appointment_empty_day;
            // This matches only because keys come from .Date and _today is midnight; DateTime
            // equality compares ticks, not Kind.
            if (Events.ContainsKey(_today))
            {
                _calendarData.CalendarEventItems =
                    GenerateEventItems(Events[_today] as ICollection<EventModel>);
                // With three appointments today this reads 3 followed by the per-day amount text.
                _calendarData.DayInfoText = $"{Events[_today].Count} {StringResources.create_appointment_amount_day}";
            }

            CalendarData = _calendarData;
        }

        /// <summary>
        /// One row per event: its two-digit position, its time range and its address. Null or
        /// empty input gives an empty list.
        /// </summary>
        private static IList<CalendarEventItem> GenerateEventItems(ICollection<EventModel> daySelectedEvents)
        {
            var eventItems = new List<CalendarEventItem>();
            if (daySelectedEvents == null || daySelectedEvents.Count == 0)
            {
                return eventItems;
            }

            var index = 0;
            foreach (var evt in daySelectedEvents)
            {
                // Incremented before use, so numbering starts at 1: the first row reads 01 and the
                // tenth reads 10.
                index++;
                // Times use 24-hour invariant format whatever Culture holds, e.g. 14:05 - 15:00;
                // an event loaded without an end date shows its start time twice.
                eventItems.Add(new CalendarEventItem
                {
                    Number = index < 10 ? $"0{index}" : index.ToString(CultureInfo.InvariantCulture),
                    FromToTimes = $"{evt.Starting.ToString("HH:mm", CultureInfo.InvariantCulture)} - {evt.Ending.ToString("HH:mm", CultureInfo.InvariantCulture)}",
                    AddressDescription = evt.Name
                });
            }

            return eventItems;
        }

        /// <summary>
        /// Created once in the constructor; each load clears and refills this same instance.
        /// </summary>
        public EventCollection Events { get;  }



        /// <summary>
        /// Each read builds a new Command that forwards the tapped DateTime to DayTapped.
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

        private void DayTapped(DateTime date)
        {
            _logger.Debug($"DayTapped: {date}");
            SelectedDate = date;
            // This is an exact tick match: a tapped value with any time of day other than midnight
            // finds no entry.
            if (Events.ContainsKey(date))
            {
                _calendarData.CalendarEventItems =
                    GenerateEventItems(Events[date] as ICollection<EventModel>);
                _calendarData.DayInfoText = $"{Events[date].Count} {StringResources.create_appointment_amount_day}";
            }
            else
            {
                // An empty day sets null rows here, while GenerateEventItems returns an empty
                // list.
                _calendarData.CalendarEventItems = null;
                _calendarData.DayInfoText = StringResources.create_appointment_empty_day;
            }
            // The same instance is reassigned to raise the change notification for its texts.
            CalendarData = _calendarData;
        }
    }
}
