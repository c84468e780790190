/*
 * Wraps a Survey object whose setter runs Ensure.ArgumentNotNull. ToString reads two ids through
 * it, for example "Survey id: S1, interviewer id: U1".
 */
using Nfield.Capi.Client.Core.ClientData;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal class SurveyParameters : CmdletParametersBase
    {
        #region Fields

        private Survey _survey;

        #endregion

        #region Properties

        public Survey Survey
        {
            get
            {
                EnsureInitialized();
                return _survey;
            }

            set
            {
                Ensure.ArgumentNotNull(value, "Survey");
                _survey = value;
            }
        }

        #endregion

        public override string ToString()
        {
            return "Survey id: " + Survey.SurveyId + ", interviewer id: " + Survey.InterviewerId;
        }
    }
}
