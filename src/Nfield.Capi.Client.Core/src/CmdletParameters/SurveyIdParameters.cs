/*
 * Base for the survey-scoped parameter classes. The SurveyId setter runs
 * Ensure.ArgumentNotNullOrEmptyString, and subclasses build on ToString through base.ToString().
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal class SurveyIdParameters : CmdletParametersBase
    {
        #region Fields

        private string _surveyId;

        #endregion

        #region Properties

        public string SurveyId
        {
            get
            {
                EnsureInitialized();
                return _surveyId;
            }

            set
            {
                Ensure.ArgumentNotNullOrEmptyString(value, "SurveyId");
                _surveyId = value;
            }
        }
        #endregion

        /// <summary>
        /// Gives "Survey id: S1"; subclasses append their own fields to this text.
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId;
        }
    }
}
