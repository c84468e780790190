/*
 * Lowercase string values that mark an item as optional or required.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    internal static class RequiredValue
    {
        public const string Optional = "optional";
        public const string Required = "required";
    }
}
