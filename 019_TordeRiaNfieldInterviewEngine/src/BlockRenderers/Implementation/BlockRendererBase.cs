/*
 * Adapts the untyped IBlockRenderer calls to one block type. Both public entry points cast the
 * block to TBlock and throw an ArgumentException naming the actual type when the cast fails.
 * Otherwise they forward to the protected typed overloads. Subclasses must implement rendering and
 * may override next-block selection.
 */
using System;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    abstract class BlockRendererBase<TBlock> : IBlockRenderer
        where TBlock: class, IBlock
    {
        public bool Render(IBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");

            // A null block is rejected first, so a failed cast here means a block of another type;
            // the message is formatted with the invariant culture.
            var b = block as TBlock;
            if (b == null)
            {
                // Unsupported block, throw an exception.
                const string format = "Unsupported parameter type: {0}";
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, format, block.GetType().Name), "block");
            }

            return Render(b, context);
        }

        public IDocumentElement<IBlock> NextBlock(IBlock block, IExecutionContext context, bool fromChild)
        {
            Ensure.ArgumentNotNull(block, "block");

            var b = block as TBlock;
            if (b == null)
            {
                // Unsupported block, throw an exception.
                const string format = "Unsupported parameter type: {0}";
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, format, block.GetType().Name), "block");
            }

            return NextBlock(b, context, fromChild);
        }

        protected abstract bool Render(TBlock block, IExecutionContext context);

        /// <summary>
        /// Default flow continues with the block's next sibling, whatever the value of fromChild.
        /// </summary>
        protected virtual IDocumentElement<IBlock> NextBlock(TBlock block, IExecutionContext context, bool fromChild)
        {
            Unused.Parameters(block, context);

            // No special action needed
            return block.NextSibling;
        }
    }
}
