/*
 * Sample column names as const strings. Const values are compiled into each assembly that uses
 * them, so a change needs those assemblies rebuilt.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public static class SampleColumns
    {
        public const string InterviewNumber = "TTInterviewNumber";
        public const string InterviewerId = "TTInterviewerId";
        public const string Language = "TTLanguage";
        public const string StatusCode = "TTStatusCode";
        public const string AvailabilityCode = "TTAvailabilityCode";

    }
}
