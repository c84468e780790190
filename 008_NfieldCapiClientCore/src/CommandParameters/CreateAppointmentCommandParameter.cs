namespace Nfield.Capi.Client.Core.CommandParameters
{
    using TordeRia;

    /// <summary>
    /// Command parameter for the create appointment command.
    /// </summary>
    public class CreateAppointmentCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// The address id.
        /// </summary>
        public string AddressId { get; set; }

        /// <summary>
        /// The sampling point id.
        /// </summary>
        public string SamplingPointId { get; set; }

        /// <summary>
        /// The survey id.
        /// </summary>
        public string SurveyId { get; set; }

        /// <summary>
        /// The appointment date.
        /// </summary>
        public string AppointmentDate { get; set; }

        /// <summary>
        /// The appointment end date, kept as a string like AppointmentDate.
        /// </summary>
        public string AppointmentEndDate { get; set; }

        /// <summary>
        /// Override to string.
        /// </summary>
        /// <returns>The tostring representation.</returns>
        public override string ToString()
        {
            // The appointment dates are left out of the log text.
            return "Survey id: {0}, Sampling point id: {1}, Address id: {2}".FormatInvariant(this.SurveyId, this.SamplingPointId, this.AddressId);
        }
    }
}
