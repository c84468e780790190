using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Non-generic entry points check arguments, honour cancellation and cast to TBlock before
    /// dispatching to the typed overloads.
    /// </summary>
    internal abstract class BlockRendererBase<TBlock> : IBlockRenderer
        where TBlock : class, IBlock
    {
        #region Interface methods

        /// <summary>The render async.</summary>
        /// <param name="block">The block.</param>
        /// <param name="context">The context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A <see cref="Task{TResult}" />.</returns>
        public Task<bool> RenderAsync(IBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // Cancellation is checked once before rendering starts; the typed overload must check
            // again if it needs to.
            cancellationToken.ThrowIfCancellationRequested();

            var typedBlock = block as TBlock;
            if (typedBlock == null)
            {
                // A renderer registered for the wrong block type fails here with the runtime type
                // name rather than with a cast exception further in.
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unsupported parameter type: {0}", block.GetType().Name), "block");
            }
            return this.CallRenderAsync(typedBlock, context, cancellationToken);
        }

        /// <summary>
        /// The extra async wrapper keeps the public method synchronous, so argument and
        /// cancellation exceptions are thrown straight to the caller instead of being captured in
        /// the task.
        /// </summary>
        private async Task<bool> CallRenderAsync(TBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            var result = await this.RenderAsync(block, context, cancellationToken);
            return result;
        }

        /// <summary>The next block async.</summary>
        /// <param name="block">The block.</param>
        /// <param name="context">The context.</param>
        /// <param name="fromChild">The from child.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A <see cref="Task{TResult}" />.</returns>
        public Task<IDocumentElement<IBlock>> NextBlockAsync(IBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            cancellationToken.ThrowIfCancellationRequested();

            var typedBlock = block as TBlock;
            if (typedBlock == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unsupported parameter type: {0}", block.GetType().Name), "block");
            }

            return this.CallNextBlockAsync(typedBlock, context, fromChild, cancellationToken);
        }

        private async Task<IDocumentElement<IBlock>> CallNextBlockAsync(TBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            var result = await this.NextBlockAsync(block, context, fromChild, cancellationToken);
            return result;
        }

        #endregion

        #region Virtual methods

        /// <summary>Renders asynchronously a block object</summary>
        /// <param name="block">The block.</param>
        /// <param name="context">The context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Returns true on a successful rendering</returns>
        protected abstract Task<bool> RenderAsync(TBlock block, IExecutionContext context, CancellationToken cancellationToken);

        /// <summary>
        /// Finds the next block async.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="context">The context.</param>
        /// <param name="fromChild">The from child.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task{TResult}" />.
        /// </returns>
        protected virtual Task<IDocumentElement<IBlock>> NextBlockAsync(TBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            // The default continues with the next sibling, which is null at the end of the list,
            // and ignores fromChild.
            return Task.FromResult(block.NextSibling);
        }

        #endregion
    }
}
