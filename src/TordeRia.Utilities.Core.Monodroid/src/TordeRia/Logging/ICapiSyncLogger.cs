using System;
using System.Threading.Tasks;

namespace TordeRia.Logging
{
    /// <summary>
    /// Records raw sync payloads; the identifier lets entries be matched to a request.
    /// </summary>
    public interface ICapiSyncLogger
    {
        /// <summary>
        /// Logs the binary content without a request identifier
        /// </summary>
        Task LogAsync(byte[] content);

        /// <summary>
        /// Logs the binary content with a request identifier
        /// </summary>
        Task LogAsync(
            byte[] content,
            Guid requestId);
    }
}
