/*
 * Names of system variables, held as const strings.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public static class SystemVariables
    {
        public const string Language = "LANGUAGE";
        public const string IsTest = "_ISTEST";
    }
}
