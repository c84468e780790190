using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
  [BlockRendererDefinition(BlockType.Intro)]
  [BlockRendererDefinition(BlockType.Introduction)]
  internal sealed class IntroductionBlockRenderer : CompoundBlockRendererBase<ICompoundBlock>
  {
    private readonly IPerformanceMeter _performanceMeter;

    public IntroductionBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IPerformanceMeter performanceMeter)
      : base(blockRendererRegistry)
    {
      Ensure.ArgumentNotNull(performanceMeter, "performanceMeter");

      _performanceMeter = performanceMeter;
    }

    protected override async Task<bool> RenderAsync(ICompoundBlock block, IExecutionContext context, CancellationToken cancellationToken)
    {
      Ensure.ArgumentNotNull(block, "block");
      Ensure.ArgumentNotNull(context, "context");

      ICompoundBlock introductionBlock = block;
      // Without an enclosing new block, the block renders its own content. With one, the current
      // language picks the variant, falling back to the default IntroBlock or IntroductionBlock;
      // for example, a language with no intro of its own uses the default.
      INewBlock newBlock = block.FindTypedParent<INewBlock>();
      if (newBlock != null)
      {
        IVariableValuesHelper variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
        string language = variableValuesHelper.CurrentLanguage;
        switch (block.BlockType)
        {
          case BlockType.Intro:
            ICompoundBlock introBlock = newBlock.FindIntroBlock(language);
            introductionBlock = introBlock ?? newBlock.IntroBlock;
            break;
          case BlockType.Introduction:
            ICompoundBlock introductionBlock2 = newBlock.FindIntroductionBlock(language);
            introductionBlock = introductionBlock2 ?? newBlock.IntroductionBlock; ;
            break;
        }
      }
      // For example, a web interview whose chosen intro holds only whitespace returns false and
      // shows nothing, while a CATI interview still builds the screen.
      if (context.Survey.Channel != InterviewChannel.Cati && introductionBlock.IsWhiteSpace)
      {
        return false;
      }
      await _performanceMeter.StartAsync("Process quickcode for intro", cancellationToken);

      IAnswerHistory answerHistory = context.GetExtension<IAnswerHistory>();
      answerHistory.UpdateCurrent(null, null);

      IPosition position = context.GetExtension<IPosition>();
      IScreenBuilder screenBuilder = context.GetExtension<IScreenBuilder>();
      // Position and the segment's runtime id use the rendered block itself, even when the content
      // comes from a language variant.
      await position.SetCurrentAsync(new PositionItem { Block = block, ScreenId = screenBuilder.ScreenId }, cancellationToken);

      IExecutingBlockContainer executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
      string blockId = executingBlockContainer.GetRuntimeId(block);

      ISegmentBuilder segmentBuilder = screenBuilder.AddSegmentBuilder(blockId);
      segmentBuilder.AddGroupBuilder(GroupContentType.TextOnly, "text introduction");
      if (context.Survey.CanShowButton(ButtonDefinition.Start))
      {
        segmentBuilder.AddButtons(new[] { ButtonDefinition.Start });
      }

      await HandleSubBlocksAsync(introductionBlock, context, cancellationToken);

      // The screen is counted only after the segment is filled, so the whitespace early return
      // leaves the count unchanged.
      position.CurrentScreenCount++;

      return true;
    }
  }
}
