/*
 * Adds a sampling point id to the survey id; its setter runs Ensure.ArgumentNotNullOrEmptyString.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class DownloadSamplingPointCountsParameters : SurveyIdParameters
    {
        #region Fields

        private string _samplingPointId;

        #endregion

        #region Properties

        public string SamplingPointId
        {
            get
            {
                EnsureInitialized();
                return _samplingPointId;
            }
            set
            {
                Ensure.ArgumentNotNullOrEmptyString(value, "SamplingPointId");
                _samplingPointId = value;
            }
        }

        #endregion

        /// <summary>
        /// Extends the base text, for example "Survey id: S1, Sampling point id: P7".
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + ", Sampling point id: " + SamplingPointId;
        }
    }
}
