/*
 * Adds a map of interview ids to per-interview flags for uploading captured media. The setter runs
 * Ensure.ArgumentNotNull, and with no ToString override the log shows only the survey id.
 */
using System.Collections.Generic;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class UploadCapturedMediaParameters : SurveyIdParameters
    {
        #region Fields

        /// <summary>
        ///     Key: interviewId, Value: addressNeedsToBeReleased.
        /// </summary>
        private IDictionary<string, bool> _interviews;

        #endregion

        #region Properties

        public IDictionary<string, bool> Interviews
        {
            get
            {
                EnsureInitialized();
                return _interviews;
            }

            set
            {
                Ensure.ArgumentNotNull(value, "Interviews");
                _interviews = value;
            }
        }

        #endregion
    }
}
