namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Parameters for the CreateContact command.
    /// </summary>
    public class CreateContactCommandParameter : CommandParameterBase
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
        /// The response code
        /// </summary>
        public int? ResponseCode { get; set; }

        /// <summary>
        /// Start date as a raw string; it is passed on without parsing.
        /// </summary>
        public string StartContactDate { get; set; }

        /// <summary>
        /// Set when the new contact should also get an end date.
        /// </summary>
        public bool SetEndContactDate { get; set; }

        /// <summary>
        /// ResponseCode and SetEndContactDate are not included in this text.
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Sampling point id: " + SamplingPointId + ", Address id: " + AddressId + ", StartContactDate: " + StartContactDate;
        }

    }
}
