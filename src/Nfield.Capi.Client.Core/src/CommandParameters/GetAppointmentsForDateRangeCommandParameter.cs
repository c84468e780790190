namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Parameters for the GetAppointmentsForDateRange command.
    /// </summary>
    public class GetAppointmentsForDateRangeCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// Appointment date from in UTC
        /// </summary>
        public string AppointmentDateFromUtc { get; set; }

        /// <summary>
        /// Appointment date to in UTC
        /// </summary>
        public string AppointmentDateToUtc { get; set; }
    }
}
