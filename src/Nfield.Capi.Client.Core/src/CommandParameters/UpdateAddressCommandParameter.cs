namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Address update; Details is the new content and is not logged.
    /// </summary>
    public class UpdateAddressCommandParameter : CommandParameterBase
    {
        public string AddressId { get; set; }
        public string SamplingPointId { get; set; }
        public string SurveyId { get; set; }
        public string Details { get; set; }

        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Sampling point id: " + SamplingPointId + ", Address id: " + AddressId;
        }
    }
}
