/*
 * Writes one log line tagged with a correlation id and an integer level.
 */
namespace Nfield.Capi.Client.Core.Logging
{
    public interface IEncryptedFileLogger
    {
        void WriteLine(string correlationId, int level, string message);
    }
}
