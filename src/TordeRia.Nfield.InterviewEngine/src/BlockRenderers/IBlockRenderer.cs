using System.Threading;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Threading.Tasks;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    /// <summary>
    /// A renderer is obtained per block type from IBlockRendererRegistry.GetRendererForBlockType.
    /// </summary>
    internal interface IBlockRenderer
    {
        /// <summary>
        /// Yields only a bool; the following block is chosen separately by NextBlockAsync.
        /// </summary>
        Task<bool> RenderAsync(IBlock block, IExecutionContext context, CancellationToken cancellationToken);

        /// <summary>
        /// The next block to be rendered will be determined and returned.
        /// </summary>
        /// <param name="block">This block</param>
        /// <param name="context"></param>
        /// <param name="fromChild">true if the request for the next block is made from a child block</param>
        /// <param name="cancellationToken"></param>
        /// <returns>the next block to be rendered if any has been found.</returns>
        Task<IDocumentElement<IBlock>> NextBlockAsync(IBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken);
    }
}
