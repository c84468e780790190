/*
 * Schema name constants. The format joins two values with an underscore, so "d1" and "surveydata"
 * give "d1_surveydata".
 */
namespace TordeRia.Nfield
{
    public static class DBSchemaNames
    {
        public const string SurveyData = "surveydata";

        public const string SurveyDataWithDomain = "{0}_{1}"; // "{DomainId}_{SurveyDataSchemaName}"
    }
}
