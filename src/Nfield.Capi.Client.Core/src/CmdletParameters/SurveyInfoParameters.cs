/*
 * Wraps a SurveyInfo object whose setter runs Ensure.ArgumentNotNull. ToString reads through it,
 * so it must be set first; survey S1 gives "Survey id: S1, survey type: " followed by the type.
 */
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal class SurveyInfoParameters : CmdletParametersBase
    {
        #region Fields

        private SurveyInfo _surveyInfo;

        #endregion

        #region Properties

        public SurveyInfo SurveyInfo
        {
            get
            {
                EnsureInitialized();
                return _surveyInfo;
            }

            set
            {
                Ensure.ArgumentNotNull(value, "SurveyInfo");
                _surveyInfo = value;
            }
        }

        #endregion

        public override string ToString()
        {
            return "Survey id: " + SurveyInfo.SurveyId +
                   ", survey type: " + SurveyInfo.SurveyType;
        }
    }
}
