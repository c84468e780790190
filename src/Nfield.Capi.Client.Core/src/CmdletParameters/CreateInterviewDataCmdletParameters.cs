/*
 * Carries the interview result plus four flags that choose which parts of the interview data to
 * include. Each getter calls the base class's EnsureInitialized before returning its field, and
 * only the InterviewResult setter runs a check. ToString builds a log line from these values, so
 * InterviewResult must already be set before it is called.
 */
using System;
using TordeRia;
using TordeRia.Nfield.Models;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal class CreateInterviewDataCmdletParameters : CmdletParametersBase
    {
        #region Fields

        /// <summary>
        /// Stays null until the setter is used; ToString reads three ids through it.
        /// </summary>
        private InterviewResult _interviewResult;
        private bool _includeAllData;
        private bool _includeParaData;
        private bool _includeClosedAnswerData;
        private bool _includeOpenAnswerData;

        #endregion

        #region Properties

        /// <summary>
        /// The setter runs Ensure.ArgumentNotNull on the value before storing it; the four flags
        /// take any value and default to false.
        /// </summary>
        public InterviewResult InterviewResult
        {
            get
            {
                EnsureInitialized();
                return _interviewResult;
            }
            set
            {
                Ensure.ArgumentNotNull(value, "InterviewResult");
                _interviewResult = value;
            }
        }

        public bool IncludeAllData
        {
            get
            {
                EnsureInitialized();
                return _includeAllData;
            }
            set
            {
                _includeAllData = value;
            }
        }

        public bool IncludeParaData
        {
            get
            {
                EnsureInitialized();
                return _includeParaData;
            }
            set
            {
                _includeParaData = value;
            }
        }

        public bool IncludeClosedAnswerData
        {
            get
            {
                EnsureInitialized();
                return _includeClosedAnswerData;
            }
            set
            {
                _includeClosedAnswerData = value;
            }
        }

        public bool IncludeOpenAnswerData
        {
            get
            {
                EnsureInitialized();
                return _includeOpenAnswerData;
            }
            set
            {
                _includeOpenAnswerData = value;
            }
        }

        #endregion

        /// <summary>
        /// Calls EnsureInitialized once per property it reads. IncludeOpenAnswerData is not part of
        /// the text.
        /// </summary>
        public override string ToString()
        {
            // With all data and closed answers on, this gives "Include all data: True, include
            // paradata: False, include closed answer data: True, interview id: I1, survey id: S1,
            // domain id: D1".
            return String.Format("Include all data: {0}, include paradata: {1}, include closed answer data: {2}",
                    IncludeAllData,
                    IncludeParaData,
                    IncludeClosedAnswerData) +
                ", interview id: " + InterviewResult.InterviewId +
                ", survey id: " + InterviewResult.SurveyId + ", domain id: " + InterviewResult.DomainId;
        }
    }
}
