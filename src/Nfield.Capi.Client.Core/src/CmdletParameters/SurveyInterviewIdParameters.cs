using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    /// <summary>
    /// Adds an interview id to the survey id. The setter takes any value, including null.
    /// </summary>
    internal class SurveyInterviewIdParameters : SurveyIdParameters
    {
        #region Fields

        /// <summary>
        ///     Id of the interview.
        /// </summary>
        private string _interviewId;

        #endregion

        #region Properties

        public string InterviewId
        {
            get
            {
                EnsureInitialized();
                return _interviewId;
            }

            set
            {
                _interviewId = value;
            }
        }

        #endregion

        /// <summary>
        /// Builds its own text rather than calling base.ToString(), with no space after the colon:
        /// "Survey id: S1, Interview id:I9".
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Interview id:" + InterviewId;
        }
    }
}
