/*
 * Lowercase names for three logging levels, kept as string constants.
 */
namespace Nfield.Capi.Client.Core.Model
{
    public static class LoggingLevel
    {
        public const string Debug = "debug";
        public const string Information = "information";
        public const string Error = "error";
    }
}
