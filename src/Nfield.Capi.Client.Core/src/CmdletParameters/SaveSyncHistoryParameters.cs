/*
 * Records one sync run for the history: a survey id, a result code and a sync type. The survey id
 * takes any value, including null, while the other two setters run Ensure.ArgumentNotNull. Each
 * getter calls EnsureInitialized first.
 */
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.CommandParameters;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    /// <summary>
    ///     Parameter for SaveSyncHistoryCmdlet, which will be used to specify how the sync was performed
    /// </summary>
    internal sealed class SaveSyncHistoryParameters : CmdletParametersBase
    {
        #region Fields
        private string _surveyId;

        private SyncResultCode _syncResult;

        private SyncType _syncType;
        #endregion

        #region Properties

        /// <summary>
        /// Declared here rather than inherited from SurveyIdParameters, so null and empty values
        /// are stored as given.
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
                _surveyId = value;
            }
        }

        public SyncResultCode SyncResult
        {
            get
            {
                EnsureInitialized();
                return _syncResult;
            }

            set
            {
                Ensure.ArgumentNotNull(value, "SuccessState");
                _syncResult = value;
            }
        }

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

        /// <summary>
        /// string.Format prints a null argument as empty text, so an unset survey id gives "Survey
        /// id: , Sync result: " followed by the two enum names.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Survey id: {0}, Sync result: {1}, Sync type: {2}", SurveyId, SyncResult, SyncType);
        }
    }
}
