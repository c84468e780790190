namespace Nfield.Capi.Client.Core.CommandParameters
{
    using TordeRia;

    /// <summary>
    /// Command parameter for the create address command.
    /// </summary>
    public class CreateAddressCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// The survey id.
        /// </summary>
        public string SurveyId { get; set; }

        /// <summary>
        /// The sampling point id.
        /// </summary>
        public string SamplingPointId { get; set; }

        /// <summary>
        /// The details.
        /// </summary>
        public string Details { get; set; }

        /// <summary>
        /// Override to string.
        /// </summary>
        /// <returns>The tostring representation.</returns>
        public override string ToString()
        {
            // Details are left out of the log text.
            return "Survey id: {0}, Sampling point id: {1}".FormatInvariant(this.SurveyId, this.SamplingPointId);
        }
    }
}
