/*
 * Handles End, EndWithReason and EndUsable blocks in data-map mode: three sealed classes bind the
 * block types and delegate to one shared base. The base renders nothing and does its work while
 * moving on, updating the builder's reachability state before standard navigation. Inside an
 * interview-dependent scope, an end nested in neither a repeat nor an if switches the builder to
 * UnreachableScope, while a nested end removes the enclosing if's decision. Outside such a scope,
 * the builder is told that what follows is unreachable, passing the enclosing repeat's line
 * number.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.End)]
    internal sealed class EndBlockDataMapRenderer : EndBlockDataMapRendererBase<IEndBlock>
    {
        /// <summary>
        /// Adds nothing to the shared base beyond binding the End block type.
        /// </summary>
        protected override async Task<IDocumentElement<IBlock>> NextBlockAsync(IEndBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            var nextElement = await base.NextBlockAsync(block, context, fromChild, cancellationToken);
            return nextElement;
        }
    }

    [DataMapRendererDefinition(BlockType.EndWithReason)]
    internal sealed class EndWithReasonBlockDataMapRenderer : EndBlockDataMapRendererBase<IEndWithReasonBlock>
    {
        protected override async Task<IDocumentElement<IBlock>> NextBlockAsync(IEndWithReasonBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            var nextElement = await base.NextBlockAsync(block, context, fromChild, cancellationToken);
            return nextElement;
        }
    }

    [DataMapRendererDefinition(BlockType.EndUsable)]
    internal sealed class EndUsableBlockDataMapRenderer : EndBlockDataMapRendererBase<IEndUsableBlock>
    {
        protected override async Task<IDocumentElement<IBlock>> NextBlockAsync(IEndUsableBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            var nextElement = await base.NextBlockAsync(block, context, fromChild, cancellationToken);
            return nextElement;
        }
    }

    internal class EndBlockDataMapRendererBase<TBlock> : BlockRendererBase<TBlock> where TBlock : class, IBlock
    {
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        protected override Task<bool> RenderAsync(TBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // Nothing is rendered for an end block; all builder work happens in NextBlockAsync.
            return Task.FromResult(false);
        }

        protected override async Task<IDocumentElement<IBlock>> NextBlockAsync(TBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            // Looked up before branching because both the scoped and the unscoped paths use the
            // enclosing repeat.
            var parentRepeat = block.FindTypedParent<IRepeatBlock>();

            if (dataMapBuilder.HasMode(DataMapBuilderMode.InterviewDependentScope))
            {
                var parentIf = block.FindTypedParent<IIfBlock>();
                // If block is not nested within another block
                if (parentRepeat == null && parentIf == null)
                {
                    dataMapBuilder.AddMode(DataMapBuilderMode.UnreachableScope);
                }
                else
                {
                    // When only a repeat encloses the block, parentIf is null and null is passed
                    // as the decision id.
                    dataMapBuilder.RemoveDecision(parentIf?.UniqueId());
                }
            }
            else if (block is IEndWithReasonBlock == false || parentRepeat != null)
            {
                // allow consecutive end / endWithReason blocks that are not nested within loops
                dataMapBuilder.SetUnreachable(parentRepeat?.LineNumber);
            }

            // Navigation is left to the base only after the builder has been updated.
            return await base.NextBlockAsync(block, context, fromChild, cancellationToken);
        }
    }
}
