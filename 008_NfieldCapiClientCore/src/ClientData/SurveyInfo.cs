/*
 * Describes a survey's quick-code and interviewer-instructions files by MD5 and size, keeping its
 * survey type as a string. The internal extension checks that string against survey features.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.ClientData
{
    public class SurveyInfo
    {
        public string SurveyId { get; set; }
        public string SurveyName { get; set; }
        public string QuickCodeMD5 { get; set; }
        public long QuickCodeSize { get; set; }

        public string InterviewerInstructionsMD5 { get; set; }
        public long InterviewerInstructionsSize { get; set; }

        public string SurveyType { get; set; }
    }

    internal static class SurveyInfoExtensions
    {
        /// <summary>
        /// Parses SurveyType with Enum.TryParse, which is case-sensitive; a null or unparsable
        /// value returns false, and otherwise the enum's own HasFeatures gives the answer.
        /// </summary>
        public static bool HasFeatures(this SurveyInfo surveyInfo, SurveyFeatures surveyFeatures)
        {
            Ensure.ArgumentNotNull(surveyInfo, "surveyInfo");
            SurveyType result;

            return Enum.TryParse(surveyInfo.SurveyType, out result) && result.HasFeatures(surveyFeatures);
        }
    }
}
