/*
 * Carries both ends of a date range as strings rather than parsed dates, so the format is left to
 * whoever reads them.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// GetAppointmentsForDateRangeCommandParameter
    /// </summary>
    public class GetAppointmentsForDateRangeCommandParameter : CommandParameterBase
    {
        public string AppointmentDateFromUtc { get; set; }
        public string AppointmentDateToUtc { get; set; }
    }
}
