namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Parameters for the CreateAppointment command.
    /// </summary>
    public class CreateAppointmentCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// Address Id
        /// </summary>
        public string AddressId { get; set; }

        /// <summary>
        /// Sampling Point Id
        /// </summary>
        public string SamplingPointId { get; set; }

        /// <summary>
        /// Survey Id
        /// </summary>
        public string SurveyId { get; set; }

        /// <summary>
        /// Appointment date in UTC
        /// </summary>
        public string AppointmentDate { get; set; }

        /// <summary>
        /// Appointment end date in UTC
        /// </summary>
        public string AppointmentEndDate { get; set; }

        /// <summary>
        /// Both dates are logged as the raw strings they arrived as; nothing here parses or checks
        /// that the end date comes after the start.
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Sampling point id: " + SamplingPointId + ", Address id: " + AddressId + ", AppointmentDate: " + AppointmentDate + ", AppointmentEndDate: " + AppointmentEndDate;
        }
    }
}
