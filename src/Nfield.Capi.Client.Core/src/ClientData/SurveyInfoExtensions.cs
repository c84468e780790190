/*
 * Adds a feature check on SurveyInfo that parses its survey type string into the SurveyType enum
 * and then asks that type about the features.
 */
using System;
using TordeRia;
using TordeRia.Nfield;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.ClientData
{
    /// <summary >
    ///     Provides extension methods for SurveyInfo
    /// </summary >
    internal static class SurveyInfoExtensions
    {
        public static bool HasFeatures(this SurveyInfo surveyInfo, SurveyFeatures surveyFeatures)
        {
            Ensure.ArgumentNotNull(surveyInfo, "surveyInfo");
            SurveyType surveyType;
            // A type string that does not parse gives false instead of throwing.
            return Enum.TryParse(surveyInfo.SurveyType, out surveyType) && surveyType.HasFeatures(surveyFeatures);
        }
    }
}
