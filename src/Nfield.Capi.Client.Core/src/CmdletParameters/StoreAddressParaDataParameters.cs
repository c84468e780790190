/*
 * Identifies an address by survey, sampling point and address id for storing its paradata. The
 * survey and sampling point setters run Ensure.ArgumentNotNull, but the address id takes any
 * value.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal class StoreAddressParaDataParameters : CmdletParametersBase
    {
        #region Fields

        private string _addressId;

        private string _samplingPointId;

        private string _surveyId;

        #endregion

        #region Properties

        /// <summary>
        /// Unlike in GetAddressParaDataParameters, this setter does not check its value.
        /// </summary>
        public string AddressId
        {
            get
            {
                EnsureInitialized();
                return _addressId;
            }

            set
            {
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
        /// A null address id prints as empty text, giving "Survey id: S1, Sampling point id: P1,
        /// Address id: ".
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId +
                   ", Sampling point id: " + SamplingPointId +
                   ", Address id: " + AddressId;
        }
    }
}
