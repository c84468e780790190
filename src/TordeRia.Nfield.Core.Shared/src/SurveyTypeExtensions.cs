/*
 * Declares an attribute that attaches SurveyDomainSettings to a field, such as an enum member, and
 * extension methods that classify SurveyType values by flag bits or by fixed members.
 */
namespace TordeRia.Nfield
{
    using System;

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SurveyTypeAttribute : Attribute
    {
        public SurveyTypeAttribute(SurveyDomainSettings surveyDomainSettings)
        {
            SurveyDomainSettings = surveyDomainSettings;
        }

        public SurveyDomainSettings SurveyDomainSettings { get; private set; }
    }

    public static class SurveyTypeExtensions
    {
        public static bool HasFeatures(this SurveyType surveyType, SurveyFeatures features)
        {
            // Passes when every bit of features is also set in the type: bits 0110 with features
            // 0010 pass, with 0011 fail, and features 0 always pass.
            return ((int)surveyType & (int)features) == (int)features;
        }

        public static bool IsOnline(this SurveyType surveyType)
        {
            return surveyType == SurveyType.OnlineBasic;
        }

        public static bool IsCapi(this SurveyType surveyType)
        {
            return surveyType == SurveyType.Advanced || surveyType == SurveyType.Basic || surveyType == SurveyType.EuroBarometer;
        }
    }
}
