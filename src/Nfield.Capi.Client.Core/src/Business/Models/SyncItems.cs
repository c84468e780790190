/*
 * Text labels naming the kinds of item handled in a sync, as compile-time constants. The values
 * are lowercase phrases, some with spaces.
 */
namespace Nfield.Capi.Client.Core.Business.Models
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
