/*
 * Adds the sampling points whose images are synced to the survey id. The setter runs
 * Ensure.ArgumentNotNull, and with no ToString override the log shows only the survey id.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class SyncSamplingPointImagesParameters : SurveyIdParameters
    {
        #region Fields

        private IEnumerable<SamplingPoint> _samplingPoints;

        #endregion

        #region Properties

        public IEnumerable<SamplingPoint> SamplingPoints
        {
            get
            {
                EnsureInitialized();
                return _samplingPoints;
            }

            set
            {
                Ensure.ArgumentNotNull(value, "SamplingPoints");
                _samplingPoints = value;
            }
        }

        #endregion
    }
}
