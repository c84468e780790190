using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// Builds the screen to show, from the current position, by moving back or forward, or as the
    /// end page.
    /// </summary>
    internal interface IScreenRenderer
    {
        /// <summary>
        /// Pass true to also log the block count while rendering.
        /// </summary>
        Task<Screen> RenderScreenFromCurrentAsync(bool shouldLogBlockCount, CancellationToken cancellationToken);

        Task<Screen> RenderScreenByMovingBackAsync(CancellationToken cancellationToken);

        Task<Screen> RenderScreenByMovingForwardAsync(CancellationToken cancellationToken);

        /// <summary>
        /// The end reason picks which end page is shown.
        /// </summary>
        Task<Screen> RenderEndpageAsync(int endReason, CancellationToken cancellationToken);

        /// <summary>
        /// Indicates whether quick code present init section.
        /// </summary>
        bool HasInitSection { get; }

        /// <summary>
        /// Gets default interview engine template to be used by client.
        /// </summary>
        (string path, string filename) GetDefaultTemplate();
    }
}
