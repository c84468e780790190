/*
 * Holds the two string values accepted by a Required constraint.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public static class RequiredValue
    {
        public const string Optional = "optional";
        public const string Required = "required";
    }
}
