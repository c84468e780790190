/*
 * Holds lower-case, readable labels for sync items. Unlike the other constant classes here, the
 * values differ from the member names, and some contain spaces, such as "log files".
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public static class SyncItems
    {
        public const string SurveysItem = "surveys";
        public const string DatabaseItem = "database";
        public const string SurveyItem = "survey";
        public const string LogItem = "log files";
        public const string TemplateItem = "template";
        public const string ThemeItem = "theme";
        public const string TemplateAndThemesItem = "templates and themes";
    }
}
