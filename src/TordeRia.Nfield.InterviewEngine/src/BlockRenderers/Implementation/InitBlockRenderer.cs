using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
  [BlockRendererDefinition(BlockType.Init)]
  internal sealed class InitBlockRenderer : CompoundBlockRendererBase<IInitBlock>
  {
    public InitBlockRenderer(IBlockRendererRegistry blockRendererRegistry)
      : base(blockRendererRegistry)
    {
    }

    protected override Task<bool> RenderAsync(IInitBlock block, IExecutionContext context, CancellationToken cancellationToken)
    {
      return Task.FromResult(false);
    }

    protected override Task<IDocumentElement<IBlock>> NextBlockAsync(IInitBlock block, IExecutionContext context, bool fromChild, CancellationToken cancellationToken)
    {
      Ensure.ArgumentNotNull(block, "block");
      Ensure.ArgumentNotNull(context, "context");

      if (!fromChild)
      {
        return Task.FromResult(block.NextSibling);
      }

      // On return from a child, the running instance is looked up by the block's ExecutionId. Its
      // ReturnTo is read before Deactivate is called, and that block becomes the next one to
      // execute.
      IExecutingBlockContainer blockContainer = context.GetExtension<IExecutingBlockContainer>();
      IExecutingBlock executingBlock = blockContainer.GetExecutingBlock(block.ExecutionId);
      IExecutingSubroutine executingSubroutine = executingBlock as IExecutingSubroutine;
      IDocumentElement<IBlock> returnTo = executingSubroutine.ReturnTo;
      executingBlock.Deactivate();

      return Task.FromResult(returnTo);
    }
  }
}
