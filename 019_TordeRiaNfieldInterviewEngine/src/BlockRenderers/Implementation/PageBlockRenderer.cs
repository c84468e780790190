/*
 * Renders a page as a new screen segment. It clears the current answer, records this page and the
 * screen id as the current position, and adds the buttons the context offers. It then opens a
 * segment keyed by the page's runtime id, renders the child blocks into it, and counts one more
 * screen.
 */
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
	[BlockRendererDefinition(BlockType.Page)]
	internal sealed class PageBlockRenderer : CompoundBlockRendererBase<ICompoundBlock>
	{
		public PageBlockRenderer(IBlockRendererRegistry blockRendererRegistry)
			: base(blockRendererRegistry)
		{
		}

		protected override bool Render(ICompoundBlock block, IExecutionContext context)
		{
			Ensure.ArgumentNotNull(block, "block");
			Ensure.ArgumentNotNull(context, "context");
			IAnswerHistory answerHistory = context.GetExtension<IAnswerHistory>();
			answerHistory.UpdateCurrent(null, null);
			IPosition position = context.GetExtension<IPosition>();
			IScreenBuilder screenBuilder = context.GetExtension<IScreenBuilder>();
			position.Current = new PositionItem { Block = block, ScreenId = screenBuilder.ScreenId };
			IScreenBuilder screenBuilder2 = context.GetExtension<IScreenBuilder>();
			screenBuilder2.AddButtons(context.GetAvailableButtons());
			IExecutingBlockContainer executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
			string runtimeId = executingBlockContainer.GetRuntimeId(block);
			// The page starts with a text-only "text" group; OpenInputItemRenderer starts its own
			// input-items group when it finds this one current.
			screenBuilder2.AddSegmentBuilder(runtimeId).AddGroupBuilder(GroupContentType.TextOnly, "text");
			HandleSubBlocks(block, context);
			position.CurrentScreenCount++;
			return true;
		}
	}
}
