/*
 * Adds an interviewer id and a start interview type to the survey id. The interviewer id setter
 * runs Ensure.ArgumentNotNullOrEmptyString, while the start type takes any value. Both getters
 * call EnsureInitialized first.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    /// <summary>
    ///     Parameters for navigating to an interview.
    /// </summary>
    internal sealed class NavigateToInterviewParameters : SurveyIdParameters
    {
        #region Fields

        /// <summary>
        ///     Interviewer id of the interview to navigate to.
        /// </summary>
        private string _interviewerId;

        /// <summary>
        /// A field left unset holds the enum's default value.
        /// </summary>
        private Capi.Client.Core.CommandParameters.StartInterviewType _startInterviewType;

        #endregion

        #region Properties

        public string InterviewerId
        {
            get
            {
                EnsureInitialized();
                return _interviewerId;
            }

            set
            {
                Ensure.ArgumentNotNullOrEmptyString(value, "InterviewId");
                _interviewerId = value;
            }
        }

        public Capi.Client.Core.CommandParameters.StartInterviewType StartInterviewType
        {
            get
            {
                EnsureInitialized();
                return _startInterviewType;
            }

            set
            {
                _startInterviewType = value;
            }
        }

        #endregion

        /// <summary>
        /// The interviewer id is not included. Survey S1 gives "Survey id: S1, Start interview
        /// type: " followed by the enum name.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, Start interview type: {1}",
                base.ToString(),
                StartInterviewType);
        }
    }
}
