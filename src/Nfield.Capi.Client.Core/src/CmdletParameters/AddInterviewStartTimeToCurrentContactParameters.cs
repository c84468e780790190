/*
 * Holds the survey, sampling point and address ids for a cmdlet, which the base class's Initialize
 * fills by reflection. Each getter first calls EnsureInitialized, so reading any id before
 * Initialize throws InvalidOperationException. Each setter passes its value to
 * Ensure.ArgumentNotNull before storing it.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class AddInterviewStartTimeToCurrentContactParameters : CmdletParametersBase
    {
        private string _addressId;
        private string _samplingPointId;
        private string _surveyId;

        public string AddressId
        {
            get
            {
                EnsureInitialized();
                return _addressId;
            }
            set
            {
                Ensure.ArgumentNotNull(value, nameof(AddressId));
                _addressId = value;
            }
        }

        public string SamplingPointId
        {
            get
            {
                EnsureInitialized();
                return _samplingPointId;
            }
            set
            {
                Ensure.ArgumentNotNull(value, nameof(SamplingPointId));
                _samplingPointId = value;
            }
        }

        public string SurveyId
        {
            get
            {
                EnsureInitialized();
                return _surveyId;
            }
            set
            {
                Ensure.ArgumentNotNull(value, nameof(SurveyId));
                _surveyId = value;
            }
        }

        public override string ToString()
        {
            // Reads the ids through the getters, so calling this before Initialize throws instead
            // of printing empty ids.
            return "Survey id: " + SurveyId + ", Sampling point id: " + SamplingPointId + ", Address id: " + AddressId;
        }
    }
}
