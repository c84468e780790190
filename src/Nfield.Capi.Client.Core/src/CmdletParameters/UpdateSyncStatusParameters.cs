/*
 * Adds a sync type and a success flag to the survey id for updating sync status. Neither setter
 * checks its value, and both getters call EnsureInitialized first.
 */
using System;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class UpdateSyncStatusParameters : SurveyIdParameters
    {
        #region Fields

        private SyncType _syncType;

        private bool _isSuccessful;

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
                _syncType = value;
            }
        }

        public bool IsSuccessful
        {
            get
            {
                EnsureInitialized();
                return _isSuccessful;
            }

            set
            {
                _isSuccessful = value;
            }
        }
        #endregion


        /// <summary>
        /// The SurveyId setter rejects null and empty values, so "Total session" appears only when
        /// SurveyId was never set; otherwise the text is the base "Survey id: S1".
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(SurveyId))
            {
                return "Total session";
            }
            return base.ToString();
        }
    }
}
