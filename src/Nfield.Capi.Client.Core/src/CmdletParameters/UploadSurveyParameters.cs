/*
 * Adds a sync type to the survey id for an upload. The setter runs Ensure.ArgumentNotNull, and the
 * log shows only the inherited survey id text.
 */
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    /// <summary>
    /// Parameter class for <see cref="UploadSurvey" />.
    /// </summary>
    internal sealed class UploadSurveyParameters : SurveyIdParameters
    {
        #region Fields

        private SyncType _syncType;

        #endregion

        #region Properties

        public SyncType SyncType
        {
            get
            {
                EnsureInitialized();
                return _syncType;
            }

            set
            {
                Ensure.ArgumentNotNull(value, "SyncType");
                _syncType = value;
            }
        }
        #endregion
    }
}
