/*
 * Renders an introduction screen. It records history, sets the current position to this block, and
 * adds a Start button if the survey allows it. It then opens a text-only segment and group keyed
 * by the block's runtime id, and renders the sub-blocks. Inside a multilingual new block, those
 * sub-blocks are taken from the version for the current language.
 */
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.StructuredDocuments;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Counters;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.IntroBlockType)]
    [BlockRendererDefinition(BlockType.IntroductionBlockType)]
    internal sealed class IntroductionBlockRenderer : CompoundBlockRendererBase<ICompoundBlock>
    {
        private readonly IPerformanceMeter _performanceMeter;

        public IntroductionBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IPerformanceMeter performanceMeter)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(performanceMeter, "performanceMeter");
            _performanceMeter = performanceMeter;
        }

        protected override bool Render(ICompoundBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            _performanceMeter.Start("Process quickcode for intro");

            // Called before position.Current is replaced below, so it acts on the item that was
            // current until now.
            var history = context.GetExtension<IAnswerHistory>();
            history.UpdateCurrent();

            var position = context.GetExtension<IPosition>();
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            // The position and the segment id use the block as reached. Only the sub-blocks
            // rendered later use the language-specific replacement.
            position.Current = new PositionItem { Block = block, ScreenId = screenBuilder.ScreenId }; 
            var survey = context.Survey;

            if (survey.CanShowButton(ButtonDefinition.Start))
                screenBuilder.AddButtons(ButtonDefinition.Start);

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            string blockId = executingBlockContainer.GetRuntimeId(block);
            screenBuilder.AddSegmentBuilder(blockId).AddGroupBuilder(GroupContentType.TextOnly, "text introduction");

            // Without a multilingual parent, the block's own sub-blocks are rendered.
            var multilingualBlock = block.FindTypedParent<INewBlock>();

            if (multilingualBlock != null)
            {
                var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
                var selectedLanguageId = variableValuesHelper.CurrentLanguage;
                switch (block.BlockType)
                {
                    case BlockType.IntroductionBlockType:
                        // Falls back to the parent's default introduction when none matches the
                        // current language id; the same holds for the intro case below.
                        block = multilingualBlock.FindIntroductionBlock(selectedLanguageId) ?? multilingualBlock.IntroductionBlock;
                        break;

                    case BlockType.IntroBlockType:
                        block = multilingualBlock.FindIntroBlock(selectedLanguageId) ?? multilingualBlock.IntroBlock;
                        break;
                }
            }
            
            HandleSubBlocks(block, context);

            // The screen count grows by one per introduction rendered.
            position.CurrentScreenCount++;

            // Returns true, unlike the other renderers shown here, which return false.
            return true;
        }
    }
}
