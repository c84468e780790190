/*
 * Identifies one address by survey, sampling point and address id for reading its paradata. Each
 * setter runs Ensure.ArgumentNotNull and each getter calls EnsureInitialized first.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class GetAddressParaDataParameters : CmdletParametersBase
    {
        #region Fields

        private string _addressId;

        private string _samplingPointId;

        private string _surveyId;

        #endregion

        #region Properties

        public string AddressId
        {
            get
            {
                EnsureInitialized();
                return _addressId;
            }

            set
            {
                Ensure.ArgumentNotNull(value, "AddressId");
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
                Ensure.ArgumentNotNull(value, "SamplingPointId");
                _samplingPointId = value;
            }
        }

        /// <summary>
        /// Declared here rather than inherited from SurveyIdParameters, so only null is checked,
        /// not an empty string.
        /// </summary>
        public string SurveyId
        {
            get
            {
                EnsureInitialized();
                return _surveyId;
            }

            set
            {
                Ensure.ArgumentNotNull(value, "SurveyId");
                _surveyId = value;
            }
        }

        #endregion

        /// <summary>
        /// Survey S1, point P1 and address A1 give "Survey id: S1, Sampling point id: P1, Address
        /// id: A1".
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId +
                   ", Sampling point id: " + SamplingPointId +
                   ", Address id: " + AddressId;
        }
    }
}
