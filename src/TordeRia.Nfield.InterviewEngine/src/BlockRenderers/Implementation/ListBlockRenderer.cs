using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
  [BlockRendererDefinition(BlockType.CategoryList)]
  [DataMapRendererDefinition(BlockType.CategoryList)]
  internal sealed class ListBlockRenderer : BlockRendererBase<IListBlock>
  {
    protected override Task<bool> RenderAsync(IListBlock block, IExecutionContext context, CancellationToken cancellationToken)
    {
      return Task.FromResult(false);
    }

    protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IListBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
    {
      Ensure.ArgumentNotNull(block, "block");
      Ensure.ArgumentNotNull(context, "context");

      // The active reference is read from the executing instance before Deactivate is called. A
      // normal arrival falls through to the base renderer.
      if (fromChild)
      {
        IExecutingBlockContainer blockContainer = context.GetExtension<IExecutingBlockContainer>();
        IExecutingBlock executingBlock = blockContainer.GetExecutingBlock(block.ExecutionId);
        IExecutingCategoryListReference executingCategoryListReference = executingBlock as IExecutingCategoryListReference;
        ICategoryListReferenceBlock referenceBlock = executingCategoryListReference.ActiveCategoryListReference;
        executingBlock.Deactivate();

        return Task.FromResult((IDocumentElement<IBlock>)referenceBlock);
      }
      return base.NextBlockAsync(block, context, fromChild, cancellationToken);
    }
  }
}
