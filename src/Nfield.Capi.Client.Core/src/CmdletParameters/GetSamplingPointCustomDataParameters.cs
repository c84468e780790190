/*
 * Holds the survey and sampling point ids for the custom data cmdlet. Setters reject null, and
 * getters call EnsureInitialized before returning a value.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class GetSamplingPointCustomDataParameters : CmdletParametersBase
    {
        private string? _samplingPointId;

        public string SamplingPointId
        {
            // The null-forgiving operator relies on EnsureInitialized having confirmed
            // initialization.
            get { EnsureInitialized(); return _samplingPointId!; }
            set { Ensure.ArgumentNotNull(value, "SamplingPointId"); _samplingPointId = value; }
        }

        private string? _surveyId;

        public string SurveyId
        {
            get { EnsureInitialized(); return _surveyId!; }
            set { Ensure.ArgumentNotNull(value, "SurveyId"); _surveyId = value; }
        }

        public override string ToString()
        {
            // Reads both ids through their getters, so it also triggers EnsureInitialized.
            return "Survey id: " + this.SurveyId + ", Sampling point id: " + this.SamplingPointId;
        }
    }
}
